-- Stand-in for the game build tool's mod-parser Lua file, which can't be had here: a few entries in each table the program looks for.
local formList = {
	["^(%d+)%% increased"] = "INC",
	["^(%d+)%% reduced"] = "RED",
	["^(%d+)%% more"] = "MORE",
}
local modNameList = {
	["strength"] = "Str",
	["maximum life"] = "Life",
	["evasion rating"] = "Evasion",
}
local modFlagList = {
	["with swords"] = { flags = ModFlag.Sword },
}
local preFlagList = {
	["^hits deal "] = { flags = ModFlag.Hit },
}
local modTagList = {
	["on enemies"] = { tag = { type = "GlobalEffect" } },
}
local specialModList = {
	["you have onslaught"] = { flag("Condition:Onslaught") },
}
