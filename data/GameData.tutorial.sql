-- Type-2 tutorials (TutorialManager.showTutorialPopup): appeartype is a Type2AppearType name, hilightobject the
-- scene object shown over the dimmed UI. Their text (TutorType2): steps separated by tabs; "(who,gif,where)"
-- starts a speaker: who A..G (A speaks on the left), gif the TutorialType2 animation, where 1 bottom 2 center 3 top.
-- The stages that show them list them in their level ("tutorials" in Episode<n>.ep); the list of the stage
-- opened or played last also serves the map's moments after it (GACHA_OPEN, BTBOX_OPEN).
INSERT OR IGNORE INTO tutorialdata (tutornumber, tutorcode, appeartype, hilightobject) VALUES
(1, 'TUTORIAL_TYPE2_01', 'AFTER_START', 'MissionUI'),
(2, 'TUTORIAL_TYPE2_02', 'AFTER_START', 'Turn'),
(3, 'TUTORIAL_TYPE2_03', 'SUCCESS_OPEN', NULL),
(4, 'TUTORIAL_TYPE2_04', 'FAIL_OPEN', NULL),
(5, 'TUTORIAL_TYPE2_05', 'USE_IT_CHANGE', 'BlockChangeUI'),
(6, 'TUTORIAL_TYPE2_06', 'BEFORE_START', 'BS_ADDTURN'),
(7, 'TUTORIAL_TYPE2_07', 'KEYUI_OPEN', 'objKey'),
(8, 'TUTORIAL_TYPE2_08', 'BTBOX_OPEN', NULL),
(9, 'TUTORIAL_TYPE2_09', 'GACHA_OPEN', NULL);
INSERT OR IGNORE INTO stringtable (strkey, EN) VALUES
('TUTORIAL_TYPE2_01', '(B,1,2)Burst {0} blocks to clear this stage!' || char(9) || 'The goal and the blocks burst so far show here.'),
('TUTORIAL_TYPE2_02', '(A,2,1)Each block you place uses a turn.' || char(9) || 'Reach the goal before the turns run out.'),
('TUTORIAL_TYPE2_03', '(C,0,2)Stage clear! A higher score gives more stars.'),
('TUTORIAL_TYPE2_04', '(D,0,2)No turns left? Continue with more turns, or try again.'),
('TUTORIAL_TYPE2_05', '(E,0,1)Pick the block you want instead of this one.'),
('TUTORIAL_TYPE2_06', '(B,0,2)Boosters help from the first turn: +3 turns gives you three more.'),
('TUTORIAL_TYPE2_07', '(B,0,2)Clearing a stage now gives keys.' || char(9) || 'Keys open the mystery box on the map.'),
('TUTORIAL_TYPE2_08', '(C,0,2)The mystery box opened! The next box needs more keys.'),
('TUTORIAL_TYPE2_09', '(D,0,2)Draw new buddies here with tickets, rubies or coins.');
