-- The prologue's speech bubbles (PrologueUI.setText: TUTORIAL_TYPE1_<step + 1>_<bubble>, step = TutorialManager.Type1Step).
-- The draw steps (03, 06, 09) have one bubble: the placement moves on.
INSERT OR IGNORE INTO stringtable (strkey, EN) VALUES
('TUTORIAL_TYPE1_01_00', 'Welcome to the game!'),
('TUTORIAL_TYPE1_01_01', 'Let''s play your first stage.'),
('TUTORIAL_TYPE1_02_00', 'This is the block you place next.'),
('TUTORIAL_TYPE1_02_01', 'Look at its shape.'),
('TUTORIAL_TYPE1_03_00', 'Draw the block into the gap at the bottom.'),
('TUTORIAL_TYPE1_04_00', 'Full rows burst!'),
('TUTORIAL_TYPE1_04_01', 'Bursting rows reaches the goal.'),
('TUTORIAL_TYPE1_05_00', 'Here comes another block.'),
('TUTORIAL_TYPE1_05_01', 'Look at its shape.'),
('TUTORIAL_TYPE1_06_00', 'Fill the square gap with it.'),
('TUTORIAL_TYPE1_07_00', 'Well done! Several rows at once score more.'),
('TUTORIAL_TYPE1_08_00', 'One more block.'),
('TUTORIAL_TYPE1_09_00', 'Fit it into the last gap.'),
('TUTORIAL_TYPE1_10_00', 'Great! You know how to burst rows.'),
('TUTORIAL_TYPE1_11_00', 'Here is a gift for you.'),
('TUTORIAL_TYPE1_11_01', 'Choose your first buddy.'),
('TUTORIAL_TYPE1_12_00', 'Your journey starts here.'),
('TUTORIAL_TYPE1_12_01', 'Tap a stage to play.');
