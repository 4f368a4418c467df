-- Placeholder for a game's scripts: the entry points C# calls, each call only logged with the game's id.
local Debug = luanet.import_type('UnityEngine.Debug')

local function log(name, ...)
  local args = table.pack(...)
  local parts = {}
  for i = 1, args.n do
    local v = args[i]
    parts[#parts + 1] = type(v) == 'table' and ('{' .. table.concat(v, ', ') .. '}') or tostring(v)
  end
  Debug.Log('unitytolua.lua(' .. luanet.import_type('AssetsBundleControl').m_nGameID .. ') ' .. name .. '(' .. table.concat(parts, ', ') .. ')')
end

function SimpleInterface(name, ...)
  log(name, ...)
end

function UniInterface(name, args)
  log(name, table.unpack(args or {}))
end
