-- Placeholder for tolua's own Lua files.
return {}
