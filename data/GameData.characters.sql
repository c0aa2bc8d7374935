-- Characters and draws (issue 9): the collection sets, the draw prices, the character scene's strings.
-- The seven friends form SET_01 (a set is complete with seven members).
INSERT INTO seteffect VALUES ('SET_01', 1);

INSERT INTO startdata VALUES ('gacha_ruby_price', '30'), ('gacha_coin_price', '1000');

INSERT INTO stringtable (strkey, EN) VALUES
('SET_01', 'The seven friends'),
('BUDDY_SORT_LATEST', 'Latest'),
('BUDDY_SORT_LEVEL', 'Level'),
('BUDDY_USE', 'Use'),
('GACHA_RUBY', 'Rare draw'),
('GACHA_COIN', 'Coin draw');

INSERT OR IGNORE INTO stringtable (strkey, EN) VALUES
('POP_LACK_RUBY', 'Not enough rubies. Buy some in the shop?'),
('POP_LACK_COIN', 'Not enough coins. Buy some in the shop?');
