-- Run in WorldVM after `log`, `config` and `cs` are set, before the rule, theme and stage.
-- DIR[d]: one step forward in the maze for the heading d (0 up, 1 right, 2 down, 3 left).
DIR = { [0] = { x = 0, y = -1 }, { x = 1, y = 0 }, { x = 0, y = 1 }, { x = -1, y = 0 } }
