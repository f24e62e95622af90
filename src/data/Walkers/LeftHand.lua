-- Walker "LeftHand": keeps its left hand on the wall, picks up what it stands on and uses the
-- first item offered. Holding the key, it takes a door for a way.
local function IsOpen(c)
  return cs.map:CanEnter(c.x, c.y) or (cs.inventory:IsExist("key") and cs.map:Get(c.x, c.y) == "D")
end

function Action()
  if walker.actions.Pickup then
    return "Pickup"
  end
  if walker.actions.UseItem then
    return "UseItem", walker.actions.UseItem[1]
  end
  -- after a left turn, the way ahead is the one that was found on the left.
  if cs.history.last_move_action ~= "TurnLeft" and IsOpen(LEFT) then
    return "TurnLeft"
  end
  if IsOpen(FRONT) then
    return "MoveForward"
  end
  return "TurnRight"
end
