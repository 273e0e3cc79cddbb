@echo off
rem Placeholder for the real setup script that Setup.exe carries.
echo Arguments: %*
echo Started from: %PCW_ORIGIN%
exit /b 0
