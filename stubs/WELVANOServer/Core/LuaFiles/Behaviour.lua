-- Stand-in of the WELVANO core: keeps the six state flags and writes the recorded session to the data
-- file, one line per event.
-- flags: 1 recording, 2 BehaviourInit succeeded, 3 new data, 4 continue data, 5 core ready, 6 unused
local state = { false, false, false, false, false, false }
local dataPath, serverIp, prefix, file
local config, types, registered, samples = {}, {}, {}, {}
local luaArray, frame, clock, deltaTime = false, 0, 0, 0

local function write(...)
	if not file then return end
	local parts = { ... }
	for i = 1, select('#', ...) do parts[i] = tostring(parts[i]) end
	file:write(table.concat(parts, ' '), '\n')
end

function HasLuaArray(has) luaArray = has end
function WELVANOConfig_SetIP(ip) serverIp = ip end
function WELVANOConfig_SetKey(key) end
function BehaviourDataPath(path) dataPath = path end
function BehaviourAwake() prefix = os.date('%Y%m%d-%H%M%S') end
function BehaviourPrefix() return prefix end
function BehaviourStart() end
function BehaviourGetState() return table.unpack(state) end

function BehaviourInit(cfg, n)
	config = {}
	local first = luaArray and 1 or 0
	for i = first, first + n - 1 do
		if cfg[i]:find('=') then config[#config + 1] = cfg[i] end
	end
	state[2] = #config > 0
	return state[2]
end

function BehaviourSetState(id, value)
	state[id + 1] = value
	if id ~= 0 then return end
	if file then file:close() file = nil end
	if value then
		file = io.open(dataPath .. '/WELVANOData.txt', state[4] and 'a' or 'w')
		for _, line in ipairs(config) do write('config', line) end
		write('server', serverIp)
	end
end

function BehaviourUpdate(dt)
	deltaTime = dt
	clock = clock + dt
end

function BehaviourEndOfFrame()
	frame = frame + 1
	write('frame', frame, string.format('%.4f', deltaTime))
	for _, r in ipairs(registered) do
		if clock >= r.next then
			r.next = clock + r.value.Interval
			write('register', r.value.Name, types[r.value.TypeId + 1], r.value.Value)
		end
	end
end

function BehaviourOnLevelWasLoaded(level) write('level', level) end
function BehaviourLogCallback(message, stackTrace, logType) write('log', logType:ToString(), message) end
function BehaviourOnDestroy() BehaviourSetState(0, false) end

function APIInit(...) types = { ... } end
function APIPushSample(name) samples[#samples + 1] = name write('push', name) end
function APIPopSample() write('pop', table.remove(samples)) end
function APILogValue(name, value, t) write('value', name, types[t + 1], value) end
function APILogValueV(name, x, y, z) write('vector', name, x, y, z) end
function APIRegister(value) registered[#registered + 1] = { value = value, next = clock } end
