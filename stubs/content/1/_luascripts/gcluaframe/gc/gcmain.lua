-- Placeholder for the hall's scripts: it defines the two entry points that C# calls and only logs
-- each call with its arguments.
local Debug = luanet.import_type('UnityEngine.Debug')
local function describe(v)
  if type(v) == 'userdata' then
    -- A packet body (BuYuLuaProtol) is shown as its length and text.
    local ok, b = pcall(function() return v.buffer end)
    if ok and b ~= nil then
      local chars = {}
      for i = 0, math.min(b.Length, 64) - 1 do chars[#chars + 1] = string.char(b[i]) end
      return 'bytes(' .. b.Length .. '):' .. table.concat(chars)
    end
  end
  if type(v) == 'table' then
    local parts = {}
    for i = 1, #v do parts[#parts + 1] = tostring(v[i]) end
    return '{' .. table.concat(parts, ', ') .. '}'
  end
  return tostring(v)
end

local function log(name, ...)
  local args = table.pack(...)
  local parts = {}
  for i = 1, args.n do parts[#parts + 1] = describe(args[i]) end
  Debug.Log('gcmain.lua ' .. name .. '(' .. table.concat(parts, ', ') .. ')')
end

function SimpleInterface(name, ...)
  log(name, ...)
end

function UniInterface(name, args)
  log(name, table.unpack(args or {}))
end

-- The module the device's replies reach through UnityToLua.CallMethod('Game', ...).
Game = {
  OnPause = function(...) log('Game.OnPause', ...) end,
  OnResume = function(...) log('Game.OnResume', ...) end,
  OnPayResponse = function(...) log('Game.OnPayResponse', ...) end,
}
