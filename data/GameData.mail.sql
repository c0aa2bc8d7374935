-- Strings of the mailbox, gifts and reward notices (issue 7); rows the base data already has are kept.
INSERT OR IGNORE INTO stringtable (strkey, KR, EN, JP, TW) VALUES
('MAIL_ACCEPT', '받기', 'Accept', '受け取る', '領取'),
('MAIL_ALLACCEPT', '모두 받기', 'Accept all', 'すべて受け取る', '全部領取'),
('MAIL_OK', '확인', 'OK', 'OK', '確認'),
('MAIL_GIFTBOX_DESC', '보상이 선물함으로 지급되었습니다', 'Your reward was sent to the gift box', '報酬をギフトボックスに送りました', '獎勵已發送到禮物箱'),
('MAIL_GIFTBOX_GO', '선물함 가기', 'Gift box', 'ギフトボックスへ', '前往禮物箱'),
('MAIL_WELCOME', '환영 선물', 'A welcome gift', 'ようこそギフト', '歡迎禮物'),
('MAIL_EVENT_REWARD', '이벤트 보상', 'Event reward', 'イベント報酬', '活動獎勵'),
('RUBY_NM', '루비', 'Ruby', 'ルビー', '紅寶石'),
('COIN_NM', '코인', 'Coin', 'コイン', '金幣'),
('HEART_NM', '하트', 'Heart', 'ハート', '愛心'),
('BS_ADDTURN_NM', '턴 추가', 'Extra turns', 'ターン追加', '增加回合'),
('BS_CTBOMB_NM', '십자 폭탄', 'Cross bomb', 'クロス爆弾', '十字炸彈'),
('BS_DBLBLOCK_NM', '더블 블록', 'Double block', 'ダブルブロック', '雙倍方塊'),
('BS_KINGHAM_NM', '킹 해머', 'King hammer', 'キングハンマー', '國王錘'),
('BS_SWAP_NM', '스왑', 'Swap', 'スワップ', '交換'),
('IT_CTPWR_NM', '파워 업', 'Power up', 'パワーアップ', '強化'),
('IT_MGCBRUSH_NM', '매직 브러시', 'Magic brush', 'マジックブラシ', '魔法刷'),
('IT_MINIMAM_NM', '미니 해머', 'Mini hammer', 'ミニハンマー', '迷你錘'),
('IT_SGLBLOCK_NM', '싱글 블록', 'Single block', 'シングルブロック', '單一方塊');

-- The gift texts as GiftBoxItem, PopupMailBoxList and PopupGiftBox fill them ({0} name, {1} count).
INSERT OR REPLACE INTO stringtable (strkey, EN) VALUES
('COM_REWARD_COUNT', '{0} x{1}'),
('POP_ACCEPT_STR_01', 'You received {0} x{1}.'),
('POP_ACCEPT_STR_11', 'You cannot hold any more of this.'),
('POP_ACCEPT_STR_12', 'Your hearts are unlimited now.'),
('POP_ACCEPT_STR_13', 'Your hearts are full.'),
('POP_ACCEPT_STR_14', 'Unlimited hearts added: {0}.'),
('POP_ACCEPT_STR_15', 'Use unlimited hearts ({0}) now?'),
('POP_ACCEPT_STR_16', 'Unlimited hearts cannot be added now.');

-- The notices (PopupNotice: banner_<id> with the text NOTICE_<id>).
INSERT OR IGNORE INTO stringtable (strkey, KR, EN, JP, TW) VALUES
('NOTICE_NOT_TODAY', '오늘 하루 보지 않기', 'Not again today', '今日は表示しない', '今天不再顯示'),
('NOTICE_1', '서버 점검 안내: 매주 목요일 오전 4시부터 2시간', 'Maintenance every Thursday from 4:00 for two hours', '毎週木曜日4時から2時間メンテナンスを行います', '每週四4點起維護兩小時'),
('NOTICE_2', '주말 이벤트: 스테이지 클리어 보상 두 배', 'Weekend event: stage clear rewards doubled', '週末イベント：ステージクリア報酬2倍', '週末活動：過關獎勵加倍'),
('NOTICE_3', '새 에피소드가 열렸습니다', 'A new episode is open', '新しいエピソードが開きました', '新章節已開放');

-- The episode quests (PopupQuestList) and their rewards' names.
INSERT OR IGNORE INTO stringtable (strkey, KR, EN, JP, TW) VALUES
('CLEARSTAGE_NUM', '스테이지 {0} 클리어', 'Clear stage {0}', 'ステージ{0}をクリア', '通過第{0}關'),
('TICKET_CG_NM', '코인 뽑기 티켓', 'Coin draw ticket', 'コインガチャチケット', '金幣扭蛋券'),
('HEART_FREE_NM', '무제한 하트', 'Unlimited hearts', 'ハート無制限', '無限愛心'),
('HEART_1H_NM', '무제한 하트 1시간', 'Unlimited hearts 1h', 'ハート無制限1時間', '無限愛心1小時');

-- The stage-clear event list.
INSERT OR IGNORE INTO stringtable (strkey, KR, EN, JP, TW) VALUES
('EVENT_SC_TITLE', '스테이지 클리어 이벤트', 'Stage clear event', 'ステージクリアイベント', '過關活動'),
('EVENT_SC_GO', '가기', 'Go', 'GO', '前往');

-- The login roulette.
INSERT OR IGNORE INTO stringtable (strkey, KR, EN, JP, TW) VALUES
('EVENT_LG_REWARD', '완료 보상 받기', 'Collect', '報酬を受け取る', '領取獎勵'),
('EVENT_LG_BTN_GO', '돌리기!', 'Spin!', '回す！', '轉動！');

-- The mystery box and the event stage's reward, as the code fills them ({0} the grade / the stage).
INSERT OR REPLACE INTO stringtable (strkey, EN) VALUES
('TITLE_MYSTERY_BOX', 'Mystery Box {0}'),
('PUSH_MYSTERYBOX_OPEN', 'Mystery box {0} is ready to open!'),
('EVENT_SC_ALERT01', 'Stage {0} cleared during the event!'),
('ERROR_NOT_ENOUGH_KEY', 'Not enough keys.'),
('ERROR_NO_EVENT', 'The event is over.');

-- The server's refusals in the mailbox, the quests and the roulette.
INSERT OR REPLACE INTO stringtable (strkey, EN) VALUES
('ERROR_NO_MAIL', 'This gift is no longer in the mailbox.'),
('ERROR_QUEST_NOT_ACHIEVED', 'This quest is not complete yet.'),
('ERROR_ROULETTE_COOLTIME', 'You can spin again later.');
