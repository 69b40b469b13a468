-- Sample content: the Lua entry point that ScriptLuaModule requires; it hands the frame calls to XGame.Game.
local Game = require 'XGame.Game'

function StartGame()
    print('Lua StartGame: ' .. CS_logRecord:DoString('return _VERSION'))
    CS.UIGameLoading.Close()
end

function Update(time, unscaledTime, deltaTime, unscaledDeltaTime) Game.Update(time, deltaTime) end
function FixedUpdate(fixedDeltaTime) Game.fixedFrames = Game.fixedFrames + 1 end
function LateUpdate() end
function OnApplicationFocus() print('Lua OnApplicationFocus') end
function OnApplicationLostFocus() print('Lua OnApplicationLostFocus') end
function ExitGame() print('Lua ExitGame after ' .. Game.frames .. ' frames') end
function DestroyGame() print('Lua DestroyGame') end
