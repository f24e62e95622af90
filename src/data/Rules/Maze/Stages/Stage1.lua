-- Stage "Stage1": a maze made from the seed; the key lies before the door, the goal behind it.
stage = { round = 0, round_limit = 300 }

local W, H = 9, 9

-- the maze cell in front of the walker.
local function Front()
  local d = DIR[cs.walker.d]
  return cs.walker.x + d.x, cs.walker.y + d.y
end

-- the last floor cell reached from (1,1) and the cell before each reached one.
local function Farthest(maze)
  local queue, prev, i = { { 1, 1 } }, { [W + 1] = false }, 1
  while i <= #queue do
    local x, y = table.unpack(queue[i])
    for d = 0, 3 do
      local nx, ny = x + DIR[d].x, y + DIR[d].y
      if prev[ny * W + nx] == nil and maze:Get(nx, ny) == "." then
        prev[ny * W + nx] = { x, y }
        queue[#queue + 1] = { nx, ny }
      end
    end
    i = i + 1
  end
  return queue[#queue], prev
end

function stage.Generate()
  stage.maze = {}
  local maze = cs.maze:CreateBlankMazemap(W, H, ".", "#")
  maze:Replace(".", "#")
  -- carve passages between the cells at odd positions.
  local stack = { { 1, 1 } }
  maze:Set(1, 1, ".")
  while #stack > 0 do
    local x, y = table.unpack(stack[#stack])
    local dirs = {}
    for d = 0, 3 do
      if maze:IsInsideOuter(x + DIR[d].x * 2, y + DIR[d].y * 2) and maze:Get(x + DIR[d].x * 2, y + DIR[d].y * 2) == "#" then
        dirs[#dirs + 1] = DIR[d]
      end
    end
    if #dirs == 0 then
      table.remove(stack)
    else
      local d = dirs[math.random(#dirs)]
      maze:Set(x + d.x, y + d.y, ".")
      maze:Set(x + d.x * 2, y + d.y * 2, ".")
      stack[#stack + 1] = { x + d.x * 2, y + d.y * 2 }
    end
  end
  -- the goal is the farthest cell, the door a passage halfway on the only way there, the key
  -- the farthest cell left on this side of the door.
  local goal, prev = Farthest(maze)
  local path = { goal }
  while prev[path[#path][2] * W + path[#path][1]] do
    path[#path + 1] = prev[path[#path][2] * W + path[#path][1]]
  end
  local door = path[((#path - 1) // 2 | 1) + 1]
  maze:Set(goal[1], goal[2], "G")
  maze:Set(door[1], door[2], "D")
  local key = Farthest(maze)
  maze:Set(key[1], key[2], "k")
  stage.walker = { pos = {} }
  return cs.walker:SetPos(1, 1, 2)
end

function stage.QuestStart(phase)
  log:Message("quest start: " .. config.stagename .. ", seed " .. config.seed)
  return true
end

-- the walker map and the actions offered this round.
function stage.RoundSetup(phase)
  if not cs.walker:UpdateWalkermap() then
    return false
  end
  for _, line in ipairs(walker.map) do
    log:Message(line)
  end
  local actions = { TurnLeft = true, MoveForward = true, TurnRight = true }
  if cs.items:GetItemByMapchip(walker.current_mapchip) then
    actions.Pickup = true
  end
  local x, y = Front()
  local front, usable = cs.maze:GetMazemap():Get(x, y), {}
  for _, name in ipairs(cs.walker.inventory:GetNameListTable()) do
    if cs.items:GetItemByName(name):IsUsable(front) then
      usable[#usable + 1] = name
    end
  end
  if #usable > 0 then
    actions.UseItem = usable
  end
  walker.actions = actions
  return true
end

function stage.RoundJudge(phase)
  if walker.current_mapchip == "G" then
    return true, "clear"
  end
  if stage.round >= stage.round_limit then
    return true, "failure"
  end
  return true, "next"
end

function stage.RoundAction(phase, act, obj)
  if act == "TurnLeft" then
    cs.walker:TurnLeft()
  elseif act == "TurnRight" then
    cs.walker:TurnRight()
  elseif act == "MoveForward" then
    cs.walker:MoveForward()
  elseif act == "Pickup" then
    local item = cs.items:GetItemByMapchip(walker.current_mapchip)
    if item then
      cs.walker.inventory:Add(item.name, 1)
      cs.walker:SetMapchip(item.pickuped_mapchip)
    end
  elseif act == "UseItem" then
    local item, x, y = cs.items:GetItemByName(obj), Front()
    local maze = cs.maze:GetMazemap()
    if item and cs.walker.inventory:IsExist(obj) and item:IsUsable(maze:Get(x, y)) then
      maze:Set(x, y, ".")
      cs.walker.inventory:Consume(obj, 1)
    end
  end
  return true
end

function stage.RoundNext(phase)
  stage.round = stage.round + 1
  return true
end

function stage.QuestStop(phase)
  log:Message("quest stopped at round " .. stage.round)
  return true
end

function stage.QuestClear(phase)
  log:Message("quest cleared at round " .. stage.round)
  return true
end

function stage.QuestFailure(phase)
  log:Message("quest failed at round " .. stage.round)
  return true
end
