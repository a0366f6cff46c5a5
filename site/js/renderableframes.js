// Frame script of element pages; loadFrame and the other functions they call are in renderable.js.
