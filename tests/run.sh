#!/usr/bin/env bash
# Builds the tests and runs each in a process of its own, as each run of the program is one process:
# the game code's static state (singletons, caches, settings read once) starts fresh for every test.
# Ends with the count line "N passed, N failed"; exits non-zero when a test fails.
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj -v q -nologo -clp:NoSummary || { echo "0 passed, 1 failed"; exit 1; }
mapfile -t names < <(dotnet test tests/Tests.csproj --no-build --list-tests 2>/dev/null \
    | sed -n '/The following Tests are available:/,$p' | tail -n +2 | sed 's/^[[:space:]]*//' | grep -v '^$')
passed=0; failed=0
for name in "${names[@]}"; do
    out="$(dotnet test tests/Tests.csproj --no-build --filter "FullyQualifiedName=$name" 2>&1)"
    if [ $? -eq 0 ] && grep -q "Passed!" <<<"$out"; then
        passed=$((passed + 1)); echo "passed  $name"
    else
        failed=$((failed + 1)); echo "FAILED  $name"; echo "$out" | grep -vE '^\s+at ' | tail -40
    fi
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
