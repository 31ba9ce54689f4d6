-- 建库和用户（以root执行：mariadb < db-setup.sql），然后载入表结构 src/schema.sql。
-- appcmpp2 给程序用，appcmpp2_test 给测试用（测试每次运行时重建其中的表）。
CREATE DATABASE IF NOT EXISTS appcmpp2 CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS appcmpp2_test CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'appcmpp2'@'localhost' IDENTIFIED BY 'appcmpp2';
CREATE USER IF NOT EXISTS 'appcmpp2'@'127.0.0.1' IDENTIFIED BY 'appcmpp2';
GRANT ALL ON appcmpp2.* TO 'appcmpp2'@'localhost', 'appcmpp2'@'127.0.0.1';
GRANT ALL ON appcmpp2_test.* TO 'appcmpp2'@'localhost', 'appcmpp2'@'127.0.0.1';
USE appcmpp2;
SOURCE src/schema.sql;
