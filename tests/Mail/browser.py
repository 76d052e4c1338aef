#!/usr/bin/env python3
# The user's browser in the mail test: opens the sign-in address and follows its redirects back to the program.
import sys
import urllib.request

urllib.request.urlopen(sys.argv[1], timeout=30).read()
