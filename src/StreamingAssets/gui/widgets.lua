-- Small helpers for the GUI scripts in lua/, loaded with require "widgets" from the gui folder
-- that LuaGuiInit adds to package.path.
local widgets = {}

-- A text element with the given text.
function widgets.label(x, y, text, parent)
	local label = newText(x, y, 200, 20, parent)
	label:SetText(text)
	label:SetTextAlign("left", "middle")
	return label
end

-- A status bar that reads its value and maximum from members of the local player's
-- UnityUIDataCharacter.
function widgets.bar(x, y, player, valueSource, maxSource, parent)
	local bar = newStatusBar(x, y, 200, 16, parent)
	bar:SetStatusBarTarget(player, "UnityUIDataCharacter")
	bar:SetStatusBarValueSource(valueSource)
	bar:SetStatusBarMaxValueSource(maxSource)
	return bar
end

return widgets
