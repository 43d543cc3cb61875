#!/usr/bin/env bash
# Builds the launcher, lays it out with the stand-in from stubs/ and checks each job under mono.
cd "$(dirname "$0")/.." || exit 2
t=$(mktemp -d); i=$t/install; trap 'rm -rf "$t"' EXIT
dotnet build -c Release -o "$i" -nologo -v q >/dev/null || { echo "FAIL: build"; exit 1; }
cp -r stubs/. "$i"/
pass=0 fail=0
check() { local name=$1; shift; if "$@"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $name"; fi; }

# $1: LANG; $2: the language the Studio should get; $3: the data folder's last characters
launched() {
  local d="$t/data $1$3"
  env -u LC_ALL TUMBRIKI_DATA_DIR="$d" LANG=$1 mono "$i/StudioLauncher.exe"
  printf '%s\n' "$d" -Dtumbriki.public=true "-Dtumbriki.dataDir=$d" "-Duser.dir=$d" \
    "-Dtumbriki.language=$2" -cp "$i/app/*" com.pelletro.Main >"$t/want"
  for _ in $(seq 50); do cmp -s "$t/want" "$d/launched.txt" && return; sleep .1; done
  return 1
}
check "start in Spanish" launched es_ES.UTF-8 es
check "start in another language falls back to English" launched fr_FR.UTF-8 en
check "start with a data folder ending in a backslash" launched es_ES.UTF-8 es '\'

(cd "$t" && TUMBRIKI_DATA_DIR=rel mono "$i/StudioLauncher.exe" --self-test)
printf 'LAUNCHER_READY\nStudio\n%s\n%s' "$i/runtime/bin/javaw.exe" "$t/rel" >"$t/want"
check "self-test report in the absolute data folder" cmp -s "$t/want" "$t/rel/logs/studio-launcher-self-test.txt"
XDG_DATA_HOME=$t/xdg TUMBRIKI_DATA_DIR= mono "$i/StudioLauncher.exe" --self-test
check "self-test report in the local application-data folder" \
  grep -qx "$t/xdg/Tumbriki" "$t/xdg/Tumbriki/logs/studio-launcher-self-test.txt"

cp -r "$i" "$t/broken" && rm "$t/broken/app/tumbriki-client.jar"
dialog() {
  timeout 120 xvfb-run -a bash -c 'for a in --self-test ""; do
    TUMBRIKI_DATA_DIR="$0/bad" mono "$0/broken/StudioLauncher.exe" $a &
    xdotool search --sync --onlyvisible --name "^Tumbriki$" windowfocus --sync key Return >/dev/null && wait $! || exit 1
  done' "$t"
}
check "incomplete installation shows the error dialog" dialog
check "incomplete installation writes no report" test ! -e "$t/bad/logs/studio-launcher-self-test.txt"
check "nothing started by self-test or incomplete installation" test -z "$(find "$t/rel" "$t/xdg" "$t/bad" -name launched.txt)"

echo "$pass passed, $fail failed"
[ "$fail" -eq 0 ]
