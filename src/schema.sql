-- APPCMPP2 数据库表（MariaDB）。
-- 载入：mariadb appcmpp2 < schema.sql

-- 待发送的MT短信。state：0 等待发送，1 发送中
CREATE TABLE IF NOT EXISTS mt_wait (
  guid VARCHAR(36) NOT NULL PRIMARY KEY,
  gateway_id VARCHAR(20) NOT NULL,
  ismg INT NOT NULL DEFAULT 1,
  mobile_no VARCHAR(21) NOT NULL,
  sms_content VARCHAR(2000) NOT NULL,
  serv_code VARCHAR(10) NOT NULL DEFAULT '',
  fee_type VARCHAR(2) NOT NULL DEFAULT '01',
  fee VARCHAR(6) NOT NULL DEFAULT '0',
  long_serv_no VARCHAR(21) NOT NULL DEFAULT '',
  wap_url VARCHAR(200) NOT NULL DEFAULT '',
  msg_sum INT NOT NULL DEFAULT 1,
  msg_sub INT NOT NULL DEFAULT 1,
  state INT NOT NULL DEFAULT 0,
  state_time DATETIME NULL,
  add_time DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET=utf8mb4;

-- 已发送的MT短信：ISMG的Msg_Id、提交结果和状态报告
CREATE TABLE IF NOT EXISTS mt_sent (
  guid VARCHAR(36) NOT NULL PRIMARY KEY,
  mobile_no VARCHAR(21) NOT NULL,
  sms_content VARCHAR(2000) NOT NULL,
  long_serv_no VARCHAR(21) NOT NULL,
  seq_id INT UNSIGNED NOT NULL,
  msg_id BIGINT UNSIGNED NOT NULL,
  submit_result INT NOT NULL,
  submit_time DATETIME NOT NULL,
  report_stat VARCHAR(7) NULL,
  report_done_time VARCHAR(10) NULL,
  report_time DATETIME NULL,
  KEY (msg_id)
) DEFAULT CHARSET=utf8mb4;

-- 收到的MO上行短信
CREATE TABLE IF NOT EXISTS mo_info (
  guid VARCHAR(36) NOT NULL PRIMARY KEY,
  msg_id BIGINT UNSIGNED NOT NULL,
  recv_time DATETIME NOT NULL,
  long_serv_no VARCHAR(21) NOT NULL,
  serv_code VARCHAR(10) NOT NULL,
  mobile_no VARCHAR(21) NOT NULL,
  ismg INT NOT NULL,
  sms_content VARCHAR(2000) NOT NULL,
  remark VARCHAR(200) NOT NULL,
  program_id VARCHAR(20) NOT NULL
) DEFAULT CHARSET=utf8mb4;

-- 找不到对应已发送短信的状态报告
CREATE TABLE IF NOT EXISTS report_wait (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  msg_id BIGINT UNSIGNED NOT NULL,
  stat VARCHAR(7) NOT NULL,
  is_deliver TINYINT NOT NULL,
  done_time VARCHAR(10) NOT NULL,
  recv_time DATETIME NOT NULL,
  mobile_no VARCHAR(21) NOT NULL,
  ismg INT NOT NULL
) DEFAULT CHARSET=utf8mb4;
