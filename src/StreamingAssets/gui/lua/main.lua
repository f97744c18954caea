-- The GUI that LuaGuiInit runs: loaded on its first frame, then OnLoad is given the local player
-- (read through LuaLocalPlayer), OnUpdate runs every frame, OnKeyHit and OnMouseHit on input and
-- OnDestroy before the state is closed or reloaded.
local widgets = require "widgets"

local player
local panel
local nameLabel
local pressedLabel
local checkLabel
local skill
local presses = 0

function OnLoad(localPlayer)
	player = localPlayer
	panel = newPanel(GetScreenWidth() - 260, 20, 240, 260)
	panel:SetColor(0, 0, 0, 160)

	nameLabel = widgets.label(10, 10, player:GetName(), panel)
	widgets.bar(10, 40, player, "Health", "HealthMax", panel):SetStatusBarColor(200, 40, 40, 255)
	widgets.bar(10, 62, player, "Energy", "EnergyMax", panel):SetStatusBarColor(40, 90, 200, 255)

	local button = newButton(10, 90, 100, 24, panel)
	button:OnButtonClick("OnPressed")
	pressedLabel = widgets.label(120, 92, "pressed 0 times", panel)

	local checkbox = newCheckbox(10, 124, 20, 20, panel)
	checkbox:OnCheckboxValueChange("OnChecked")
	checkLabel = widgets.label(40, 124, "off", panel)

	local scrollbar = newScrollbar(10, 154, 200, 16, panel)
	scrollbar:SetScrollbarValue(0)

	local sprite = newSprite(10, 180, 32, 32, panel)
	sprite:SetImageType("simple")

	skill = newSkillButton(60, 180, 48, 48, panel)
	skill:SetSkillButtonHotkey("1")
	skill:SetSkillButtonFillAmount(1)
	skill:SetSkillButtonFillAmount2(1)
	skill:OnSkillButtonActivate("OnSkill")

	Debug("GUI loaded for " .. player:GetName())
end

function OnUpdate()
	if nameLabel then
		nameLabel:SetText(string.format("%s  %.0f / %.0f", player:GetName(), player:GetHealth(), player:GetHealthMax()))
	end
end

function OnPressed()
	presses = presses + 1
	pressedLabel:SetText("pressed " .. presses .. " times")
end

function OnChecked(checkbox, on)
	checkLabel:SetText(on and "on" or "off")
end

function OnSkill()
	skill:SetSkillButtonFillAmount(0)
end

-- F5 reloads the scripts; F1 shows or hides the panel.
function OnKeyHit(key, code, shift, alt)
	if key == "F5" then
		ReloadLUA()
	elseif key == "F1" then
		panel:Toggle()
	end
end

function OnDestroy()
	if panel then
		panel:Clear()
		panel = nil
	end
end
