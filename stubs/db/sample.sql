-- Sample catalogue for development and tests: two sets, five expansions (one hidden from the app,
-- one published in the future), cards with a variant pair, sealed products, a code card, a card
-- without price data, and the app's settings row.

INSERT INTO pokemon_sets (ID, set_name, set_image, release_date) VALUES
(1, 'Sword & Shield', 'http://localhost:9/images/sets/swsh.png', '2020-02-07 00:00:00'),
(2, 'Scarlet & Violet', 'http://localhost:9/images/sets/sv.png', '2023-03-31 00:00:00');

INSERT INTO tcg_sets (tcg_sets_id, tcg_sets_category_id, tcg_sets_group_id, tcg_sets_name, tcg_sets_name_display, tcg_sets_image_logo, tcg_sets_image_symbol, tcg_sets_series, tcg_sets_abbreviation, tcg_sets_printed_total, tcg_sets_overall_total, tcg_sets_published, tcg_sets_modified, tcg_sets_isSupplemental, tcg_sets_showInApp) VALUES
(101, 3, 2001, 'SWSH01: Sword & Shield Base Set', 'Sword & Shield', 'http://localhost:9/images/logos/swsh1.png', 'http://localhost:9/images/symbols/swsh1.png', 'Sword & Shield', 'SSH', 202, 216, '2020-02-07 00:00:00', '2024-01-01 00:00:00', 0, 1),
(102, 3, 2002, 'SWSH: Sword & Shield Promo Cards', 'Sword & Shield Promos', 'http://localhost:9/images/logos/swshp.png', 'http://localhost:9/images/symbols/swshp.png', 'Sword & Shield', 'SWSHP', 0, 300, '2020-05-01 00:00:00', '2024-01-01 00:00:00', 1, 0),
(103, 3, 3001, 'SV01: Scarlet & Violet Base Set', 'Scarlet & Violet', 'http://localhost:9/images/logos/sv1.png', 'http://localhost:9/images/symbols/sv1.png', 'Scarlet & Violet', 'SVI', 198, 258, '2023-03-31 00:00:00', '2024-01-01 00:00:00', 0, 1),
(104, 3, 3002, 'SV02: Paldea Evolved', 'Paldea Evolved', 'http://localhost:9/images/logos/sv2.png', 'http://localhost:9/images/symbols/sv2.png', 'Scarlet & Violet', 'PAL', 193, 279, '2023-06-09 00:00:00', '2024-01-01 00:00:00', 0, 1),
(105, 3, 3099, 'SV99: Future Frontier', 'Future Frontier', 'http://localhost:9/images/logos/sv99.png', 'http://localhost:9/images/symbols/sv99.png', 'Scarlet & Violet', 'FUT', 200, 250, '2099-06-01 00:00:00', '2024-01-01 00:00:00', 0, 1);

INSERT INTO tcg_cards (tcg_cards_id, tcg_cards_group_id, tcg_cards_product_id, tcg_cards_name, tcg_cards_cardNumber, tcg_cards_rarity, tcg_cards_subType, tcg_cards_image_url, tcg_cards_is_product, tcg_cards_price_directLow, tcg_cards_price_low, tcg_cards_price_mid, tcg_cards_price_high, tcg_cards_price_market, tcg_cards_last_sync, tcg_cards_modified) VALUES
(1, 3001, 500001, 'Sprigatito', '001/198', 'Common', 'Normal', 'http://localhost:9/images/cards/500001.jpg', 0, 0.20, 0.10, 0.25, 1.00, 0.25, '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
(2, 3001, 500001, 'Sprigatito', '001/198', 'Common', 'Reverse Holofoil', 'http://localhost:9/images/cards/500001.jpg', 0, 0.60, 0.50, 0.80, 2.00, 0.75, '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
(3, 3001, 500002, 'Miraidon ex', '081/198', 'Double Rare', 'Holofoil', 'http://localhost:9/images/cards/500002.jpg', 0, -1, -1, -1, -1, -1, '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
(4, 3001, 500003, 'Koraidon ex', '125/198', 'Double Rare', 'Holofoil', 'http://localhost:9/images/cards/500003.jpg', 0, 2.00, 1.50, 2.75, 6.00, 2.50, '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
(5, 3001, 500004, 'Code Card - Scarlet & Violet Booster Pack', 'Code Card', 'Code Card', 'Normal', 'http://localhost:9/images/cards/500004.jpg', 0, 0.05, 0.01, 0.05, 0.25, 0.05, '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
(6, 3001, 500005, 'Scarlet & Violet Booster Box', '', '', 'Normal', 'http://localhost:9/images/cards/500005.jpg', 1, 110.00, 105.00, 120.00, 150.00, 120.00, '2024-01-01 00:00:00', '2024-01-02 00:00:00'),
(7, 3002, 500101, 'Meowscarada ex', '015/193', 'Double Rare', 'Holofoil', 'http://localhost:9/images/cards/500101.jpg', 0, 2.80, 2.50, 3.20, 8.00, 3.00, '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
(8, 3002, 500102, 'Chien-Pao ex', '061/193', 'Double Rare', 'Holofoil', 'http://localhost:9/images/cards/500102.jpg', 0, 1.70, 1.50, 2.00, 5.00, 1.80, '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
(9, 3002, 500103, 'Paldea Evolved Elite Trainer Box', '', '', 'Normal', 'http://localhost:9/images/cards/500103.jpg', 1, 44.00, 40.00, 48.00, 60.00, 45.00, '2024-01-01 00:00:00', '2024-01-03 00:00:00'),
(10, 2001, 400001, 'Grookey', '010/202', 'Common', 'Normal', 'http://localhost:9/images/cards/400001.jpg', 0, 0.10, 0.05, 0.10, 0.50, 0.10, '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
(11, 2001, 400002, 'Zacian V', '138/202', 'Ultra Rare', 'Holofoil', 'http://localhost:9/images/cards/400002.jpg', 0, 1.10, 1.00, 1.30, 3.00, 1.20, '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
(12, 2001, 400003, 'Sword & Shield Booster Pack', '', '', 'Normal', 'http://localhost:9/images/cards/400003.jpg', 1, 3.80, 3.50, 4.20, 6.00, 4.00, '2024-01-01 00:00:00', '2024-01-01 00:00:00'),
(13, 2002, 400100, 'Pikachu V', 'SWSH061', 'Promo', 'Holofoil', 'http://localhost:9/images/cards/400100.jpg', 0, 1.90, 1.50, 2.20, 5.00, 2.00, '2024-01-01 00:00:00', '2024-01-01 00:00:00');

INSERT INTO tcg_api (tcg_api_currentAppVersion, tcg_api_ad_trigger_count, tcg_api_affliate_link) VALUES
(1.5, 3, 'https://partner.example.com/tcg?utm_campaign=affiliate');
