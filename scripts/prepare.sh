#!/usr/bin/env bash
# Prepares this machine as a user's machine for the plug-in: the packages, MariaDB on 127.0.0.1
# with the schema, the settings key HKLM\SOFTWARE\AS-KI pointing at it, the framework keys that
# ExpTask.CheckFramework reads (written as the framework's installer does on Windows) and a
# self-made engineer certificate in the personal store.
set -euo pipefail
cd "$(dirname "$0")/.."

pkgs="mono-complete xvfb xauth mariadb-server openssl libreoffice-writer-nogui"
missing=""
for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends $missing >/dev/null
fi

DB_NAME=${DB_NAME:-aski}
DB_USER=${DB_USER:-aski}
DB_PASSWORD=${DB_PASSWORD:-aski}
if ! mysqladmin ping -h127.0.0.1 >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for i in $(seq 60); do mysqladmin ping -h127.0.0.1 >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot <<SQL
CREATE DATABASE IF NOT EXISTS $DB_NAME CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL ON $DB_NAME.* TO '$DB_USER'@'127.0.0.1';
GRANT ALL ON $DB_NAME.* TO '$DB_USER'@'localhost';
SQL
mysql -uroot "$DB_NAME" < MainDll/schema.sql

csharp -e "
var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\AS-KI\");
k.SetValue(\"DBHOST\", \"127.0.0.1\"); k.SetValue(\"DBPORT\", \"3306\"); k.SetValue(\"DBNAME\", \"$DB_NAME\");
k.SetValue(\"DBUSER\", \"$DB_USER\"); k.SetValue(\"DBPASSWORD\", \"$DB_PASSWORD\");
foreach (var n in new[] { @\"v3.5\", @\"v4\Full\" })
    Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\Microsoft\NET Framework Setup\NDP\\\" + n).SetValue(\"Install\", 1);
"

# The engineer's own signature certificate: ClassEngine reads the number (OU) and the SNILS
# (OID 1.2.643.100.3) from it.
if ! certmgr -list -c My 2>/dev/null | grep -q "OU=12345"; then
  d=$(mktemp -d)
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$d/k.pem" -out "$d/c.pem" -days 365 \
    -utf8 -subj "/CN=Иванов Иван Иванович/OU=12345/SNILS=12345678901" 2>/dev/null
  openssl pkcs12 -export -inkey "$d/k.pem" -in "$d/c.pem" -out "$d/e.pfx" -passout pass:secret \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
  certmgr -add -c -p secret My "$d/e.pfx" >/dev/null
  rm -rf "$d"
fi
