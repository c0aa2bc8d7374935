-- Master data (GameData.db): the schema of every table MasterData reads and the base rows.
-- The server stand-in builds the database from this file, then from each data/GameData.*.sql in
-- name order. Column names are the field names of the row classes (src/MasterDataRows.cs,
-- src/MasterData.cs). Stages are numbered over all episodes; an episode has 17 stages.

CREATE TABLE startdata (startkey TEXT PRIMARY KEY, startvalue TEXT);
CREATE TABLE selldata (productcode TEXT PRIMARY KEY, producttype TEXT, pricetype TEXT, price INTEGER, chargecount INTEGER, freecount INTEGER, bonuspoint INTEGER);
CREATE TABLE charinfo (charcode TEXT PRIMARY KEY, tier INTEGER, active INTEGER, skillcode TEXT, skillvalue TEXT);
CREATE TABLE chargrade (tier INTEGER PRIMARY KEY, limitcount INTEGER, maxlevel INTEGER, breaklevel INTEGER, breakcost TEXT);
CREATE TABLE charlevel (tier INTEGER, level INTEGER, exp INTEGER, PRIMARY KEY (tier, level));
CREATE TABLE skilldata (charcode TEXT, breakcount INTEGER, stringkey TEXT, value TEXT, PRIMARY KEY (charcode, breakcount));
CREATE TABLE hintdata (stage INTEGER PRIMARY KEY, hintstringkey TEXT, image TEXT);
CREATE TABLE questdata (questid INTEGER PRIMARY KEY, icon TEXT, value2 INTEGER);
CREATE TABLE tutorialdata (tutornumber INTEGER PRIMARY KEY, tutorcode TEXT, appeartype TEXT, hilightobject TEXT);
CREATE TABLE tipdata (tipcode TEXT, episode INTEGER, PRIMARY KEY (tipcode, episode));
CREATE TABLE packagedata (pg_code TEXT PRIMARY KEY, pg_group TEXT, sortorder INTEGER, ui TEXT, icon TEXT, icondisplay TEXT, discountpoint INTEGER, stringkeytitle TEXT, stringkeydesc TEXT, producttype1 TEXT, chargecount2 INTEGER);
CREATE TABLE gachaprice (gachacode TEXT PRIMARY KEY, sellcount INTEGER);
CREATE TABLE seteffect (setid TEXT, tier INTEGER);
-- One text per language (Localizer.Locale names); a NULL falls back to EN.
CREATE TABLE stringtable (strkey TEXT PRIMARY KEY, KR TEXT, EN TEXT, JP TEXT, TW TEXT);

INSERT INTO startdata VALUES
('episode_maxstage', '17'),
('heart_cooltime', '1800'),
('heart_max', '5'),
('facebookloginrwd', '10'),
('giftbox_gift_max', '100');

-- The seven friends; C_CH01_001 is every new user's character.
INSERT INTO charinfo VALUES
('C_CH01_001', 1, 1, 'NONE_SKILL', ''),
('C_CH02_001', 1, 1, 'PLAY_LINECLEAR_PTBONUS', '10'),
('C_CH03_001', 1, 1, 'PLAY_2LINECLEAR_PTBONUS', '20'),
('C_CH04_001', 2, 1, 'PLAY_3LINECLEAR_PTBONUS', '30'),
('C_CH05_001', 2, 1, 'PLAY_LINECLEAR_PTBONUS', '15'),
('C_CH06_001', 3, 1, 'PLAY_2LINECLEAR_PTBONUS', '30'),
('C_CH07_001', 3, 1, 'PLAY_3LINECLEAR_PTBONUS', '40');

INSERT INTO chargrade VALUES
(1, 3, 10, 5, '500,1000,2000'),
(2, 3, 15, 5, '1000,2000,4000'),
(3, 3, 20, 5, '2000,4000,8000');

-- Level n of every grade needs 100 * (n - 1) * n / 2 * tier exp in total (levels 1..35).
WITH RECURSIVE lv(n) AS (SELECT 1 UNION ALL SELECT n + 1 FROM lv WHERE n < 35)
INSERT INTO charlevel SELECT t.tier, lv.n, 50 * (lv.n - 1) * lv.n * t.tier FROM lv, chargrade t;

INSERT INTO skilldata SELECT charcode, b.n, 'SKILL_' || skillcode, skillvalue
FROM charinfo, (SELECT 0 AS n UNION ALL SELECT 1 UNION ALL SELECT 2 UNION ALL SELECT 3) b;

-- Pause screen hints for stages 0..34 (two episodes, whichever way they are counted).
WITH RECURSIVE st(n) AS (SELECT 0 UNION ALL SELECT n + 1 FROM st WHERE n < 34)
INSERT INTO hintdata SELECT n, 'HINT_0' || (n % 4 + 1), 'hint_0' || (n % 4 + 1) FROM st;

-- Episode quests: clear a stage of the episode.
INSERT INTO questdata VALUES (1, 'quest_stage', 5), (2, 'quest_stage', 10), (3, 'quest_stage', 17),
(4, 'quest_stage', 22), (5, 'quest_stage', 27), (6, 'quest_stage', 34);

INSERT INTO tipdata VALUES ('TIP_01', 1), ('TIP_02', 1), ('TIP_03', 2), ('TIP_04', 2), ('TIP_01', 3), ('TIP_04', 3);

INSERT INTO selldata VALUES
('RUBY_01', 'RUBY', 'cash', 1, 10, 0, 0),
('RUBY_02', 'RUBY', 'cash', 5, 50, 5, 10),
('COIN_01', 'COIN', 'ruby', 10, 1000, 0, 0),
('COIN_02', 'COIN', 'ruby', 50, 5000, 500, 10),
('HEART_01', 'HEART', 'coin', 100, 1, 0, 0);

INSERT INTO gachaprice VALUES ('G_BTBOX_01', 1), ('G_BTBOX_02', 3), ('G_BTBOX_03', 5), ('G_BTBOX_04', 7), ('G_BTBOX_05', 10);

INSERT INTO stringtable (strkey, EN) VALUES
-- title and login
('NO_PERM', 'The game needs permission to read the phone state and to write to storage.'),
('POP_GUESTLOGIN_ING', 'Play as a guest?\nYour progress stays on this device only.'),
('POP_FBFIRST_LOGIN', 'Log in with Facebook to play with your friends.'),
('ERROR_SOCIAL_LOGIN_FAIL', 'Login failed. Please try again.'),
('TIP_01', 'Clear a line to burst its blocks.'),
('TIP_02', 'Bursting several lines at once scores more.'),
('TIP_03', 'A buddy''s skill helps on hard stages.'),
('TIP_04', 'Hearts refill over time.'),
-- server errors (ToC_Error.errMsg)
('ERROR_NETWORK', 'Could not reach the server.\nPlease try again.'),
('ERROR_UNKNOWN', 'Something went wrong.'),
('ERROR_UNKNOWN_PACKET', 'The server does not know this request.'),
('ERROR_INVALID_REQUEST', 'The request was not valid.'),
('ERROR_AUTHORIZE_FAILED', 'Your session could not be verified.\nPlease log in again.'),
('ERROR_INVALID_ACCESS_TOKEN', 'Your session has expired.\nPlease log in again.'),
('ERROR_NO_EXIST_USER', 'This account does not exist.'),
('ERROR_NEED_APP_UPDATE', 'Please update the game to the latest version.'),
('ERROR_NEED_RESOURCE_UPDATE', 'New game data is available.\nThe game will restart.'),
('ERROR_NOT_ENOUGH_HEART', 'Not enough hearts.'),
('ERROR_NOT_ENOUGH_RUBY', 'Not enough rubies.'),
('ERROR_STAGE_LOCKED', 'This stage is not open yet.'),
-- common
('COM_RUBY', 'Ruby'),
('COM_COIN', 'Coin'),
('COM_HEART', 'Heart'),
('COM_LV', 'Lv.{0}'),
('COM_EPISODENUM', 'Episode {0}'),
('COM_STAGENUM', 'Stage {0}'),
('COM_REWARD_COUNT', 'x{0}'),
('COM_PRODUCTNM_01', '{0} x{1}'),
('COM_PRODUCTNM_11', '{0} rubies'),
('COM_PRODUCTNM_21', '{0} coins'),
('COM_PRODUCTNM_31', '{0} hearts'),
('COM_TICKET_CG', 'Coin box ticket'),
('COM_TICKET_RG', 'Ruby box ticket'),
('TICKET_CG', 'Coin box ticket'),
('TICKET_RG', 'Ruby box ticket'),
('CONFIRM_GAME_END', 'Quit the game?'),
-- characters (C_CHnn: the character's own name; a variant's code and code_NM rows: GameData.texts.sql)
('C_CH01', 'KOYA'), ('C_CH02', 'RJ'), ('C_CH03', 'SHOOKY'), ('C_CH04', 'MANG'),
('C_CH05', 'CHIMMY'), ('C_CH06', 'TATA'), ('C_CH07', 'COOKY'),
('COM_KOYA', 'KOYA'), ('COM_RJ', 'RJ'), ('COM_SHOOKY', 'SHOOKY'), ('COM_MANG', 'MANG'),
('COM_CHIMMY', 'CHIMMY'), ('COM_TATA', 'TATA'), ('COM_COOKY', 'COOKY'),
('SKILL_NONE_SKILL', 'No skill'),
('SKILL_PLAY_LINECLEAR_PTBONUS', '+{0}% score for each line cleared'),
('SKILL_PLAY_2LINECLEAR_PTBONUS', '+{0}% score for two lines cleared at once'),
('SKILL_PLAY_3LINECLEAR_PTBONUS', '+{0}% score for three lines cleared at once'),
('BUDDY_INUSE', 'In use'),
('BUDDY_LEVEL_MAX2', 'MAX'),
('BUDDY_SORT_GRADE', 'Grade'),
('CHAR_MAX_TIP', 'This buddy is at the highest level.'),
('POP_CHAR_BREAK_DESC', 'Raise the level cap from {1} to {2} for {0} coins?'),
-- stage hints
('HINT_01', 'Fill a whole row or column to clear it.'),
('HINT_02', 'Keep room on the board for the big shapes.'),
('HINT_03', 'Clear two lines at once for a bonus.'),
('HINT_04', 'Look at the next shapes before you place one.'),
-- lobby, mail, friends, shop
('FRIENDS_STAGE', 'Stage {0}'),
('FRIENDS_STAR', '{0} stars'),
('MT_FRIEND_REQUESTHEART', '{0} asks you for a heart.'),
('POP_FRIEND_REQUEST', 'Ask your friend for a heart?'),
('POP_FRIEND_SEND', 'Heart sent.'),
('POP_ACCEPT_STR_01', 'Received.'),
('POP_ACCEPT_STR_11', 'You received {0} rubies.'),
('POP_ACCEPT_STR_12', 'You received {0} coins.'),
('POP_ACCEPT_STR_13', 'You received {0} hearts.'),
('POP_ACCEPT_STR_14', 'You received a buddy.'),
('POP_ACCEPT_STR_15', 'You received {0} tickets.'),
('POP_ACCEPT_STR_16', 'You received unlimited hearts.'),
('POP_ALLACCEPT_STR_01', 'All gifts received.'),
('POP_ALLACCEPT_STR_11', 'There is nothing to receive.'),
('GIFT_MAX_DESC', 'Your mailbox is full.'),
('POP_BUYCONF_STR_01', 'Buy this item?'),
('POP_BUY_COMPLETE', 'Purchase complete.'),
('POP_BUYHEART_COIN_NO', 'Not enough coins.'),
('POP_BUYHEART_FAIL', 'Could not buy hearts.'),
('POP_PURCHASE_CANCEL', 'The purchase was cancelled.'),
('POP_PURCHASE_STR_01', 'The purchase failed.'),
('POP_PACKAGE_BUYCOMPLETE', 'Package bought.'),
('POP_CHAR_PACKAGE_DESC', '{0} and rubies in one package.'),
('POP_ITEM_UNABLE_DESC', 'This item cannot be used now.'),
('POP_LACK_', 'Not enough.'),
('SHOP_HOT', 'HOT'), ('SHOP_NEW', 'NEW'), ('SHOP_EVENT', 'EVENT'), ('SHOP_LIMIT', 'LIMITED'),
('SHOP_CHANCE', 'CHANCE'), ('SHOP_TWICE', 'x2'),
('HEART_INFIN_H', '{0}h'),
('HEART_INFIN_M', '{0}m'),
('TITLE_MYSTERY_BOX', 'Mystery Box'),
('TODAYS_BT_DESC_4', 'Collect keys to open today''s box.'),
('TODAYS_BT_KEYNOTI', 'Keys you got: {0}'),
('TODAYS_BT_COMPLETE', 'Today''s box is complete.'),
('QUEST_EP_BTN_TAP', 'Tap to see the quests.'),
('EVENT_LG_BTN_GO', 'Go'),
('EVENT_SC_ALERT01', 'Clear the stage during the event.'),
('EVENT_SC_EPISODE_GO', 'Go to episode {0}'),
('EVENT_SC_STAGE', 'Stage {0}'),
('EV_STAGE_CLEAR', 'Stage clear event'),
('PUSH_COLLECTION_COMPLETE', 'Collection complete!'),
('PUSH_MYSTERYBOX_OPEN', 'The mystery box is open!'),
('PUSH_QUEST_COMPLETE', 'Episode {0}: {1} quests complete!'),
('PUSH_ROULETTE_OPEN', 'The roulette is open!'),
('PUSH_HEART_FULL', 'Your hearts are full!'),
('SCE_FRRANK_STR_01', 'Friend ranking'),
('SCE_FRRANK_STR_02', 'Invite friends'),
-- in-game
('BEFORE_START', 'Ready?'),
('BS_ADDTURN', '+5 turns'),
('BS_CTBOMB', 'Bomb'),
('BS_DBLBLOCK', 'Double block'),
('BS_SWAP', 'Swap'),
('POP_INTOGAME_STR_03', 'Burst {0} blocks'),
('POP_INTOGAME_STR_04', 'Burst {0} music notes'),
('POP_INTOGAME_STR_05', 'Burst {0} iron blocks'),
('POP_INTOGAME_STR_06', 'Light up {0} cells'),
('POP_INTOGAME_STR_07', 'Burst {0} electrons'),
('POP_INGAMEGOAL01_STR_01', 'Burst the blocks'),
('POP_INGAMEGOAL03_STR_01', 'Burst the music notes'),
('POP_INGAMEGOAL04_STR_01', 'Burst the iron blocks'),
('POP_INGAMEGOAL05_STR_01', 'Light up the cells'),
('POP_INGAMEGOAL06_STR_01', 'Burst the electrons'),
('POP_INGAMEGOAL07_STR_01', 'Burst the harmoros'),
('POP_PAUSE_MISSION_01', 'Mission'),
('POP_PAUSE_MISSION_02', 'Turns left'),
('POP_PAUSE_MISSION_03', 'Score'),
('POP_PAUSE_MISSION_04', 'Goal'),
('POP_PAUSE_MISSION_05', 'Hint'),
('POP_PAUSE_USEHEART', 'Quitting now uses a heart.'),
('INGAME_CLEAR_PT_BONUS', 'Score bonus +{0}%'),
('INGAME_CLEAR_SK_BONUS', 'Skill bonus'),
('ITEM_RESULT_5_TITLE', '+5 turns'),
('ITEM_RESULT_5_DESC', 'Keep playing with 5 more turns.'),
('ITEM_RESULT_HAM_TITLE', 'Hammer'),
('ITEM_RESULT_HAM_DESC', 'Break one block.'),
('RESULT_CLEAR_NEXT', 'Next stage'),
('RESULT_CLEAR_NEXTEP', 'Next episode');
