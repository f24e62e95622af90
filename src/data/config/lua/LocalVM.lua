-- Run in LocalVM after `log` and `cs` are set, before the walker script.
-- Cells of cs.map around the walker: x to the right, y forward.
LEFT, FRONT, RIGHT = { x = -1, y = 0 }, { x = 0, y = 1 }, { x = 1, y = 0 }
