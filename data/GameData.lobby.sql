-- Strings of the lobby (issue 5): the episode drawer's names and labels, and the coming soon cell.
INSERT OR IGNORE INTO stringtable (strkey, KR, EN, JP, TW) VALUES
('WORLDMAP_EPI_NM_1', '에피소드 1 우주 정거장', 'Episode 1 Space Station', 'エピソード1 宇宙ステーション', '第1集 太空站'),
('WORLDMAP_EPI_NM_2', '에피소드 2 마을', 'Episode 2 Village', 'エピソード2 村', '第2集 村莊'),
('WORLDMAP_EPI_NM_3', '에피소드 3 별빛 숲', 'Episode 3 Starlight Forest', 'エピソード3 星の森', '第3集 星光森林'),
('WORLDMAP_COMMING_SOON', '새로운 에피소드가 곧 열려요!', 'New episodes are coming soon!', '新しいエピソードがまもなく登場！', '新的章節即將開放！');
-- The lobby's alarm for the first SNS login fills in its reward.
UPDATE stringtable SET EN = 'Thanks for logging in with Facebook!\nYou received {0}.' WHERE strkey = 'POP_FBFIRST_LOGIN';
-- The server's refusals of opening the next episode, shown where the player is.
INSERT OR REPLACE INTO stringtable (strkey, EN) VALUES
('ERROR_EPISODE_LOCKED', 'Clear the last stage of this episode first.'),
('ERROR_LAST_EPISODE', 'This is the last episode for now.');
