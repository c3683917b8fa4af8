#!/usr/bin/env bash
# Installs what is missing from Debian, prepares PostgreSQL and builds the back end; then either runs
# the tests (./start.sh test) or serves src/ at http://127.0.0.1:8080/ through nginx and fastcgi-mono-server4.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)

missing=""
for package in mono-complete mono-fastcgi-server4 nginx-light postgresql libgdiplus libmono-system-web-mvc3.0-cil fonts-dejavu-core; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

version=$(ls /usr/lib/postgresql | tail -n 1)
if ! pg_isready -h 127.0.0.1 -q; then
    # Nothing answers, so a socket lock left by a server that was killed is stale; its process number
    # may belong to another process by now, and PostgreSQL would refuse to start.
    rm -f /var/run/postgresql/.s.PGSQL.*.lock
    pg_ctlcluster "$version" main start || { tail -n 5 "/var/log/postgresql/postgresql-$version-main.log"; exit 1; }
fi
timeout 60 bash -c 'until pg_isready -h 127.0.0.1 -q; do sleep 1; done'
su postgres -c "psql -tAc \"select 1 from pg_roles where rolname = 'pab'\"" | grep -q 1 ||
    su postgres -c "psql -c \"create role pab login password 'pab'\""
# The tests start from a new database; the program keeps the one it has.
[ "${1:-}" != "test" ] || su postgres -c "dropdb --force --if-exists pab"
if ! su postgres -c "psql -lqtA" | grep -q "^pab|"; then
    su postgres -c "createdb -O pab pab"
    PGPASSWORD=pab psql -h 127.0.0.1 -U pab -d pab -v ON_ERROR_STOP=1 -q -f src/App_Data/schema.sql
fi
# The pickup folder of Web.config's mail settings.
mkdir -p /var/tmp/pab-mail

export MONO_IOMAP=all
if [ "${1:-}" = "test" ]; then
    exec dotnet test tests
fi

dotnet build src/PABHtml.csproj
cat > /etc/nginx/conf.d/pab.conf <<CONF
server {
    listen 127.0.0.1:8080;
    root $root/src;
    location / {
        include /etc/nginx/fastcgi_params;
        fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        fastcgi_param PATH_INFO "";
        fastcgi_pass 127.0.0.1:9000;
    }
}
CONF
nginx -s reload 2>/dev/null || nginx
echo "serving http://127.0.0.1:8080/"
exec fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000
