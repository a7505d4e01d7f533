@echo off
rem Stand-in for the ADK's Deployment and Imaging Tools environment: the stand-in tools
rem (copype, dism, MakeWinPEMedia) are already on PATH from stubs/.
