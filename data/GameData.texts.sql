-- Strings the player met as raw keys (issue 18): the Character scene's tabs, the characters' names
-- (the code looks a character up by its code, and a mail or gift by its code with _NM), the ruby
-- draw ticket's name and the roulette's refusal.
INSERT OR IGNORE INTO stringtable (strkey, EN) VALUES
('BUDDY_TAB_MYBUDDY', 'My buddies'),
('BUDDY_TAB_COLLECTION', 'Collection'),
('C_CH01_001', 'KOYA'), ('C_CH02_001', 'RJ'), ('C_CH03_001', 'SHOOKY'), ('C_CH04_001', 'MANG'),
('C_CH05_001', 'CHIMMY'), ('C_CH06_001', 'TATA'), ('C_CH07_001', 'COOKY'),
('C_CH01_001_NM', 'KOYA'), ('C_CH02_001_NM', 'RJ'), ('C_CH03_001_NM', 'SHOOKY'), ('C_CH04_001_NM', 'MANG'),
('C_CH05_001_NM', 'CHIMMY'), ('C_CH06_001_NM', 'TATA'), ('C_CH07_001_NM', 'COOKY'),
('TICKET_RG_NM', 'Ruby draw ticket'),
('ERROR_ROULETTE_NOT_COMPLETE', 'Spin the roulette to the end first.');
