-- Tables and columns the DataLibrary's SQL reads and writes (MySQL / MariaDB).

CREATE TABLE pokemon_sets (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    set_name VARCHAR(255) NOT NULL,
    set_image VARCHAR(512) NULL,
    release_date DATETIME NULL
);

CREATE TABLE tcg_sets (
    tcg_sets_id INT AUTO_INCREMENT PRIMARY KEY,
    tcg_sets_category_id INT NOT NULL DEFAULT 3,
    tcg_sets_group_id INT NOT NULL UNIQUE,
    tcg_sets_name VARCHAR(255) NOT NULL DEFAULT '',
    tcg_sets_name_display VARCHAR(255) NOT NULL DEFAULT '',
    tcg_sets_image_logo VARCHAR(512) NOT NULL DEFAULT '',
    tcg_sets_image_symbol VARCHAR(512) NOT NULL DEFAULT '',
    tcg_sets_series VARCHAR(255) NOT NULL DEFAULT '',
    tcg_sets_abbreviation VARCHAR(32) NOT NULL DEFAULT '',
    tcg_sets_printed_total INT NOT NULL DEFAULT 0,
    tcg_sets_overall_total INT NOT NULL DEFAULT 0,
    tcg_sets_published DATETIME NOT NULL,
    tcg_sets_modified DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    tcg_sets_isSupplemental INT NOT NULL DEFAULT 0,
    tcg_sets_showInApp INT NOT NULL DEFAULT 0
);

-- One row per card variant (subType) or sealed product (tcg_cards_is_product = 1);
-- a negative price means no price data.
CREATE TABLE tcg_cards (
    tcg_cards_id INT AUTO_INCREMENT PRIMARY KEY,
    tcg_cards_group_id INT NOT NULL,
    tcg_cards_product_id INT NOT NULL,
    tcg_cards_name VARCHAR(255) NOT NULL DEFAULT '',
    tcg_cards_cardNumber VARCHAR(64) NOT NULL DEFAULT '',
    tcg_cards_rarity VARCHAR(64) NOT NULL DEFAULT '',
    tcg_cards_subType VARCHAR(64) NOT NULL DEFAULT '',
    tcg_cards_image_url VARCHAR(512) NOT NULL DEFAULT '',
    tcg_cards_is_product INT NOT NULL DEFAULT 0,
    tcg_cards_price_directLow FLOAT NOT NULL DEFAULT -1,
    tcg_cards_price_low FLOAT NOT NULL DEFAULT -1,
    tcg_cards_price_mid FLOAT NOT NULL DEFAULT -1,
    tcg_cards_price_high FLOAT NOT NULL DEFAULT -1,
    tcg_cards_price_market FLOAT NOT NULL DEFAULT -1,
    tcg_cards_last_sync DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    tcg_cards_modified DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX (tcg_cards_group_id),
    INDEX (tcg_cards_product_id)
);

CREATE TABLE tcg_api (
    tcg_api_currentAppVersion FLOAT NOT NULL,
    tcg_api_ad_trigger_count INT NOT NULL,
    tcg_api_affliate_link VARCHAR(512) NOT NULL DEFAULT ''
);

CREATE TABLE users (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Email VARCHAR(255) NOT NULL UNIQUE,
    FirstName VARCHAR(255) NOT NULL DEFAULT '',
    LastName VARCHAR(255) NOT NULL DEFAULT '',
    Verified TINYINT(1) NOT NULL DEFAULT 0,
    Created DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- JSON of the user's collection and lists, as the app saves them.
CREATE TABLE users_collections (
    UserId INT PRIMARY KEY,
    Collection LONGTEXT NULL
);

CREATE TABLE users_lists (
    UserId INT PRIMARY KEY,
    Lists LONGTEXT NULL
);

-- One row per SaveActivity: hashed device id, app id, app version, event and text.
CREATE TABLE activities (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Uid VARCHAR(64) NOT NULL,
    AppId INT NOT NULL,
    Version FLOAT NOT NULL,
    Activity VARCHAR(64) NOT NULL,
    Description TEXT NULL,
    Created DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
