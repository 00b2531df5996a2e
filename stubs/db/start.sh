#!/bin/bash
# Database for development and tests: installs MariaDB from Debian's packages if it is missing,
# starts it, and recreates the tcg_pokellection database and its user tcg (password tcg) with
# DataLibrary/schema.sql and the sample catalogue stubs/db/sample.sql. Run as root; every run
# starts again from the sample data.
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"

if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server mariadb-client
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    service mariadb start
    for _ in $(seq 1 60); do
        mariadb-admin ping --silent >/dev/null 2>&1 && break
        sleep 1
    done
fi
mariadb-admin ping --silent >/dev/null 2>&1 || { echo "MariaDB did not start" >&2; exit 1; }

mariadb <<'SQL'
DROP DATABASE IF EXISTS tcg_pokellection;
CREATE DATABASE tcg_pokellection CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'tcg'@'localhost' IDENTIFIED BY 'tcg';
CREATE USER IF NOT EXISTS 'tcg'@'127.0.0.1' IDENTIFIED BY 'tcg';
ALTER USER 'tcg'@'localhost' IDENTIFIED BY 'tcg';
ALTER USER 'tcg'@'127.0.0.1' IDENTIFIED BY 'tcg';
GRANT ALL PRIVILEGES ON tcg_pokellection.* TO 'tcg'@'localhost';
GRANT ALL PRIVILEGES ON tcg_pokellection.* TO 'tcg'@'127.0.0.1';
SQL
mariadb tcg_pokellection < "$root/DataLibrary/schema.sql"
mariadb tcg_pokellection < "$root/stubs/db/sample.sql"
echo "MariaDB ready: database tcg_pokellection loaded with the sample data"
