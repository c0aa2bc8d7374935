-- Strings of the settings popups (issue 10); rows the base data already has are kept.
INSERT OR IGNORE INTO stringtable (strkey, KR, EN, JP, TW) VALUES
('POP_LANGUAGE_TITLE', '언어 설정', 'Language', '言語を選択', '語言設定'),
('POP_LANGUAGE_DESC', '사용할 언어를 선택하세요', 'Choose your language', '使用する言語を選んでください', '請選擇語言'),
('SCE_VERSION_STR_01', '현재 버전 {0}', 'Version {0}', 'バージョン {0}', '版本 {0}'),
('SCE_UPDATE_STR_01', '최신 버전 {0}', 'Latest version {0}', '最新バージョン {0}', '最新版本 {0}'),
('RES_DL_LOW_DESC', '저화질로 바꾸면 게임을 다시 시작합니다.', 'Switching to low resolution restarts the game.', '低画質に切り替えるとゲームを再起動します。', '切換為低畫質將重新開始遊戲。'),
('RES_DL_HIGH_DESC', '고화질로 바꾸면 추가 데이터를 내려받고 게임을 다시 시작합니다.', 'Switching to high resolution downloads more data and restarts the game.', '高画質に切り替えると追加データをダウンロードしてゲームを再起動します。', '切換為高畫質將下載更多資料並重新開始遊戲。'),
('POP_PAUSE_PAUSE_ON', 'ON', 'ON', 'ON', 'ON'),
('POP_PAUSE_PAUSE_OFF', 'OFF', 'OFF', 'OFF', 'OFF');
