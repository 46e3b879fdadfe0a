#!/usr/bin/env bash
# Builds everything into bin/: the scripts (Assembly-CSharp), the Unity stand-in, the example,
# the tests, and with gcc the native stand-ins libxbs.so, libuser32.so and libComdlg32.so beside
# them, so that Mono finds "xbs", "user32" and "Comdlg32.dll" there.
#   bash build.sh test   then runs the tests on Mono
#   bash build.sh run    then starts the program (the scene-host example)
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q -clp:NoSummary >&2
gcc -shared -fPIC -O2 -Wall -o bin/libxbs.so stubs/xbs/xbs.c -lpthread
gcc -shared -fPIC -O2 -Wall -o bin/libuser32.so stubs/user32/user32.c
gcc -shared -fPIC -O2 -Wall -o bin/libComdlg32.so stubs/comdlg32/comdlg32.c
case "${1:-}" in
test)
    status=0
    mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/nunit.consolerunner/3.16.3/tools/nunit3-console.exe" \
        bin/Tests.dll --noheader --result=bin/TestResult.xml 2>bin/device.log || status=$?
    run=$(grep -o '<test-run [^>]*>' bin/TestResult.xml)
    echo "$(echo "$run" | sed 's/.* passed="\([0-9]*\)".*/\1/') passed, $(echo "$run" | sed 's/.* failed="\([0-9]*\)".*/\1/') failed"
    exit $status
    ;;
run)
    exec mono bin/SceneHost.exe
    ;;
esac
