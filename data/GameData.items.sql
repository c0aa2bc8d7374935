-- Boosters before a stage (PopupGameStart's slots, bought in PopupBuyItem) and the in-game block change item.
INSERT OR REPLACE INTO selldata VALUES
('BS_CTBOMB_01', 'BS_CTBOMB', 'ruby', 4, 1, 0, 0),
('BS_CTBOMB_03', 'BS_CTBOMB', 'ruby', 10, 3, 0, 0),
('BS_DBLBLOCK_01', 'BS_DBLBLOCK', 'coin', 500, 1, 0, 0),
('BS_DBLBLOCK_03', 'BS_DBLBLOCK', 'coin', 1300, 3, 0, 0),
('BS_SWAP_01', 'BS_SWAP', 'coin', 300, 1, 0, 0),
('BS_SWAP_03', 'BS_SWAP', 'coin', 800, 3, 0, 0),
('IT_MGCBRUSH_01', 'IT_MGCBRUSH', 'coin', 200, 1, 0, 0),
('IT_MGCBRUSH_03', 'IT_MGCBRUSH', 'coin', 500, 3, 0, 0);

-- The mission intro popup's goal texts (MissionPopup.getGaolStringKey: 03 light, 04 buddies, 05 notes, 06 electrons, 07 iron).
INSERT OR REPLACE INTO stringtable (strkey, EN) VALUES
('BS_ADDTURN_DESC', 'Start the stage with 3 more turns.'),
('BS_CTBOMB_DESC', 'Start the stage with a super bomb as the first block.'),
('BS_DBLBLOCK_DESC', 'Every goal block you burst counts twice.'),
('BS_SWAP_DESC', 'Swap the current block with the next one whenever you like.'),
('IT_MGCBRUSH_DESC', 'Change the current block into another shape.'),
('POP_INTOGAME_STR_03', 'Light up {0} cells'),
('POP_INTOGAME_STR_04', 'Burst {0} buddies'),
('POP_INTOGAME_STR_05', 'Burst {0} music notes'),
('POP_INTOGAME_STR_06', 'Burst {0} electrons'),
('POP_INTOGAME_STR_07', 'Burst {0} iron blocks'),
('POCKET_TIP', 'Keep this block in the pocket?'),
('ERROR_NOT_ENOUGH_ITEM', 'You have none of this item.');
