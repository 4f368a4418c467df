-- Placeholder for game 119's scripts: the entry points C# calls, each call only logged.
local Debug = luanet.import_type('UnityEngine.Debug')

local function log(name, ...)
  local args = table.pack(...)
  local parts = {}
  for i = 1, args.n do
    local v = args[i]
    parts[#parts + 1] = type(v) == 'table' and ('{' .. table.concat(v, ', ') .. '}') or tostring(v)
  end
  Debug.Log('unitytolua.lua(119) ' .. name .. '(' .. table.concat(parts, ', ') .. ')')
end

function SimpleInterface(name, ...)
  log(name, ...)
end

function UniInterface(name, args)
  log(name, table.unpack(args or {}))
end
