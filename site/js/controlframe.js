// Frame script of the ControlFrame helper page; loadFrame (renderable.js) skips this page's frame.
