#!/usr/bin/env bash
# Builds VSProcess.dll and runs it in its host, Mono's installutil, under Xvfb;
# a copy of /bin/sleep named devenv stands in for Visual Studio.
set -u
dotnet build -nologo -v q -nr:false -p:UseSharedCompilation=false || exit 1
tmp=$(mktemp -d)
cp /bin/sleep "$tmp/devenv"
Xvfb -displayfd 3 -noreset 3>"$tmp/display" 2>/dev/null & xvfb=$!
trap 'kill $xvfb ${devenv-} 2>/dev/null; rm -rf "$tmp"' EXIT
timeout 10 sh -c "until [ -s $tmp/display ]; do sleep .2; done" || exit 1
export DISPLAY=:$(cat "$tmp/display")
passed=0 failed=0
install() { timeout 60 mono /usr/lib/mono/4.5/installutil.exe bin/Debug/net48/VSProcess.dll >"$tmp/out" 2>&1 & setup=$!; }
press() { timeout 30 xdotool search --sync --onlyvisible --name "VSTime Setup" key --window %1 "$1" sleep 3 2>/dev/null; }
# check NAME KEYS UNSEEN SEEN...: waits for installutil; passes if KEYS (the presses' status) is 0,
# UNSEEN was not printed and every SEEN was.
check() {
  wait $setup
  local ok=$2 seen
  grep -q "$3" "$tmp/out" && ok=1
  for seen in "${@:4}"; do grep -q "$seen" "$tmp/out" || ok=1; done
  if [ $ok = 0 ]; then
    passed=$((passed + 1)); echo "ok: $1"
  else
    failed=$((failed + 1)); echo "FAILED: $1"; cat "$tmp/out"
  fi
}

install
check "no devenv installs" 0 Rollback OnAfterInstall

"$tmp/devenv" 120 & devenv=$!
install
press Escape
check "devenv + Cancel rolls back" $? OnAfterInstall OnAfterRollback \
  "Can not create installer of type VSProcess.VSProcessDetector"

install
press Return && kill $devenv && wait $devenv 2>/dev/null
press Return
check "devenv + OK asks again, devenv ended + OK installs" $? Rollback OnAfterInstall

echo "$passed passed, $failed failed"
[ $failed = 0 ]
