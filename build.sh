#!/usr/bin/env bash
# Builds every part in Tools.slnx into bin/ and runs every test assembly under Mono and Xvfb.
# Closing line: "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

if ! dotnet build Tools.slnx -nologo -v:q -clp:ErrorsOnly -m; then
    echo "build failed"
    exit 1
fi

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/nunit.consolerunner/3.16.3/tools/nunit3-console.exe"
mapfile -t assemblies < <(ls bin/*Tests.dll)

out=$(mktemp)
# Output goes to a file, not a pipe: a server a test started (TraceSink) must not hold the run open.
# The assemblies run one after another (the stress test of 172 keeps a processor busy for minutes),
# with no input, and a run that has not ended within an hour is stopped, naming the test it was at.
timeout -k 60 3600 xvfb-run -a mono "$runner" "${assemblies[@]}" --noresult --labels=Before --workers=1 --agents=1 < /dev/null > "$out" 2>&1
status=$?
cat "$out"
if [ "$status" -eq 124 ]; then
    echo "The test run was stopped after an hour, at: $(grep '^=>' "$out" | tail -1)"
fi
summary=$(grep -E "^\s*Test Count:" "$out" | tail -1)
rm -f "$out"
passed=$(echo "$summary" | sed -nE 's/.*Passed: ([0-9]+).*/\1/p')
failed=$(echo "$summary" | sed -nE 's/.*Failed: ([0-9]+).*/\1/p')
echo "${passed:-0} passed, ${failed:-1} failed"
[ -n "$passed" ] && [ "${failed:-1}" = "0" ]
