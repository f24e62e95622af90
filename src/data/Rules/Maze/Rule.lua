-- Rule "Maze": find the key, open the door with it and reach the goal.
-- Maze chips: '#' wall, '.' floor, 'k' key, 'D' door, 'G' goal; '?' is outside the maze.
rule = {}

rule.mapchip = {
  -- The header holds the view chars after its first char; each row is a maze chip, then what
  -- the walker sees of it through each view char ('@' is the walker's own cell).
  convert_table = {
    " .@",
    "###",
    "...",
    "kkk",
    "DDD",
    "GGG",
    "???",
  },
}

rule.item_table = {
  key = { mapchip = "k", pickup = ".", usable = "D" },
}

function rule.QuestInit()
  walker = {
    enterable_mapchip = ".kG",
    view = { "...", ".@.", "..." },
    inventory = {},
    actions = {},
  }
  return true
end
