-- The shop (PopupGoods): hearts are bought with rubies (HEART_01) or, once an hour, with coins (HEART_COIN).
INSERT OR REPLACE INTO selldata VALUES
('HEART_01', 'HEART', 'ruby', 5, 1, 0, 0),
('HEART_COIN', 'HEART', 'coin', 300, 1, 0, 0);

-- Boosters before a stage (PopupBuyItem): up to four offers of one item.
INSERT OR REPLACE INTO selldata VALUES
('BS_ADDTURN_01', 'BS_ADDTURN', 'ruby', 3, 1, 0, 0),
('BS_ADDTURN_03', 'BS_ADDTURN', 'ruby', 8, 3, 0, 0),
('BS_ADDTURN_05', 'BS_ADDTURN', 'ruby', 12, 5, 1, 20);

-- The shop's popups fill these with the price, the amount or the time left.
INSERT OR REPLACE INTO stringtable (strkey, EN) VALUES
('POP_BUYCONF_STR_01', 'Buy {1} for {0}?'),
('POP_BUYHEART_COIN_NO', 'Hearts can be bought with coins again in {0}.'),
('POP_PURCHASE_STR_01', 'Buy this item in the store?'),
('ERROR_NOT_ENOUGH_COIN', 'Not enough coins.'),
('ERROR_INVALID_RECEIPT', 'The purchase could not be confirmed.');

-- Packages: the first-purchase package, and the character packages (one lobby button for the group).
-- The billing stand-in prices an id ending in cents at that (PG_FIRST_499: $4.99).
INSERT INTO packagedata VALUES
('PG_FIRST_499', 'FIRST', 1, 'PopupFirstPackage', 'PackageBtn_First', 'PRICE', 50, 'PACKAGE_FIRST_TITLE', 'PACKAGE_FIRST_DESC', NULL, 100),
('PG_CHAR_02_999', 'CHAR', 2, 'PopupCharPackage', 'PackageBtn_Char', 'TIME', 30, 'PACKAGE_CHAR_TITLE', 'PACKAGE_CHAR_DESC', 'C_CH02_001', 50),
('PG_CHAR_03_999', 'CHAR', 3, 'PopupCharPackage', 'PackageBtn_Char', 'TIME', 30, 'PACKAGE_CHAR_TITLE', 'PACKAGE_CHAR_DESC', 'C_CH03_001', 50),
('PG_CHAR_04_1999', 'CHAR', 4, 'PopupCharPackage', 'PackageBtn_Char', 'TIME', 40, 'PACKAGE_CHAR_TITLE', 'PACKAGE_CHAR_DESC', 'C_CH04_001', 120);

INSERT OR REPLACE INTO stringtable (strkey, EN) VALUES
('PACKAGE_FIRST_TITLE', 'First Purchase Package'),
('PACKAGE_FIRST_DESC', '100 rubies at half price, once only.'),
('PACKAGE_CHAR_TITLE', 'Friend Package'),
('PACKAGE_CHAR_DESC', 'A friend and rubies in one package.');

INSERT OR REPLACE INTO stringtable (strkey, EN) VALUES
('PG_CHAR_02_999', 'RJ Package'),
('PG_CHAR_03_999', 'SHOOKY Package'),
('PG_CHAR_04_1999', 'MANG Package');
