// PNG transparency needs no fix in current browsers; kept because every page loads it.
