#!/bin/bash
# Starts the local MariaDB if it does not answer, then (re)creates the test archive database
# kiwi_archive (user kiwi / password kiwi) from src/DBHelper/schema.sql. Run as root; safe to repeat.
set -e
cd "$(dirname "$0")/.."
if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || { mkdir -p /run/mysqld; chown mysql:mysql /run/mysqld; (mysqld_safe >/dev/null 2>&1 &); }
  for i in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
  mysqladmin ping >/dev/null
fi
mysql <<SQL
DROP DATABASE IF EXISTS kiwi_archive;
CREATE DATABASE kiwi_archive CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'kiwi'@'127.0.0.1' IDENTIFIED BY 'kiwi';
CREATE USER IF NOT EXISTS 'kiwi'@'localhost' IDENTIFIED BY 'kiwi';
GRANT ALL PRIVILEGES ON kiwi_archive.* TO 'kiwi'@'127.0.0.1', 'kiwi'@'localhost';
SQL
mysql --default-character-set=utf8mb4 kiwi_archive < src/DBHelper/schema.sql
