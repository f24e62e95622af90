-- Theme "Plain": one background sprite while the theme is active.
theme = {}

function theme.Init()
  return cs.sprite:Add("background")
end

function theme.Inactivate()
  cs.sprite:Remove("background")
  return true
end
