-- Friends (issue 8 jobs 1-4): the ranking's score titles (a title above the number, no placeholder),
-- the heart confirmation (asked before sending, here and in the mailbox), a friend's heart in the mailbox, the server's heart refusals.
INSERT OR REPLACE INTO stringtable (strkey, KR, EN) VALUES
('FRIENDS_STAGE', '스테이지', 'Stage'),
('FRIENDS_STAR', '별', 'Stars'),
('POP_FRIEND_SEND', '하트를 보낼까요?', 'Send your friend a heart?'),
('MAIL_FRIEND_HEART', '{0}님이 하트를 보냈습니다', '{0} sent you a heart'),
('ERROR_HEART_COOLTIME', '아직 보낼 수 없습니다', 'Not yet: wait for the cool-down'),
('ERROR_NOT_FRIEND', '친구가 아닙니다', 'Not your friend');
