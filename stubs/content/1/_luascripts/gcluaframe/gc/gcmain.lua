-- Placeholder for the hall's scripts: it defines the two entry points that C# calls and only logs
-- each call with its arguments.
local Debug = luanet.import_type('UnityEngine.Debug')
local function describe(v)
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
