-- Sample content: the module that LuaStart requires; it counts and reports frames.
local Game = { frames = 0, fixedFrames = 0 }

function Game.Update(time, deltaTime)
    Game.frames = Game.frames + 1
    print(string.format('Lua Update %d at %.2fs', Game.frames, time))
end

return Game
