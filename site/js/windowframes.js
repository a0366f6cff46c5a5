// Frame script of window pages: registers this window under its structure id for findFrame.
windowRegistry()[structureName] = window;
