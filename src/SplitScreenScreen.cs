/*
 * Runs the split-screen join screen, where four slots, each with a preview character, let up to
 * four devices join, pick a preset and start. Start creates the slots and gives slot 0 to the main
 * player's gamepad. It also gives slot 1 to the device passed to Init when that device differs.
 * Each Update polls every device index from GamepadIndex.Invalid, used for the keyboard, up to the
 * highest gamepad. A device without a slot can join the lowest free slot; a device with a slot can
 * leave, cycle presets, randomize or, on slot 0 only, start. Any change rebuilds all four labels,
 * and starting hands each active slot's device and avatar to the farm list screen.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Logic.Farm;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Input;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;

public class SplitScreenScreen : MilkPanel
{
    /// <summary>
    /// The device and avatar of one active slot, as passed to FarmListScreen.SetSplitScreen.
    /// </summary>
    public struct SplitScreenSlotSelection
    {
        public GamepadIndex gamepadIndex;
        public PlayerAvatar Avatar;


        public SplitScreenSlotSelection(GamepadIndex gi, PlayerAvatar avatar)
        {
            this.gamepadIndex = gi;
            this.Avatar = avatar;
        }
    }

    [Header("Split-screen Properties")]
    public GameObject PlayerPanelsRoot;

    /// <summary>
    /// One label per player panel, taken in Awake from the first four children of PlayerPanelsRoot.
    /// </summary>
    private TextMeshProUGUI[] playerLabels;

    public ClipGroup ChangePresetSound;
    public GameObject AppearFX;

    /// <summary>
    /// Reused for every label rebuild and cleared by setting Length to 0.
    /// </summary>
    private StringBuilder sb = new StringBuilder();


    /// <summary>
    /// A copy of FarmManager's preset list taken in Awake. ChangeAvatar cycles through it and
    /// GetNextPreset picks from it.
    /// </summary>
    private List<PlayerPreset> presetList;

    /// <summary>
    /// Rebuilt by updatePlayerLabels: the keyboard index plus each connected gamepad not held by an
    /// active slot, in index order. Inactive labels take entries from it in turn.
    /// </summary>
    private List<GamepadIndex> freeGamepadIndices = new List<GamepadIndex>();
    /// <summary>
    /// Set by Init and read once in Start.
    /// </summary>
    private GamepadIndex preassignedIndex;


    /// <summary>
    /// Created in Start, so Update expects Start to have run first.
    /// </summary>
    private SplitScreenSlot[] slots = new SplitScreenSlot[4];

    /// <summary>
    /// Action ids used as keys into each slot's InputGroup.
    /// </summary>
    private enum InputActions
    {
        Clear,
        Select,
        Randomize,
        Start
    }

    /// <summary>
    /// One player position: a preview character placed under the matching child of the preview
    /// object, plus its own input group. Free leaves the old gamepadIndex in place, but GetSlot
    /// ignores it because it also checks Active.
    /// </summary>
    class SplitScreenSlot
    {
        private CharacterBody characterBody;
        public GamepadIndex gamepadIndex;
        public PlayerPreset Preset;
        public int slotIndex;
        public bool Active;
        public InputGroup InputGroup;
        private SplitScreenScreen screen;

        public SplitScreenSlot(int slotIndex, GameObject previewGO, SplitScreenScreen screen)
        {
            this.screen=screen;
            this.slotIndex = slotIndex;
            this.Preset = null;

            CreateInputGroup();

            // The preview object needs one child per slot index, 0 to 3.
            GameObject slotPreview=previewGO.transform.GetChild(slotIndex).gameObject;
            GameObject characterBodyPrefab=ShopManager.LoadResourceGameObject("base", "Player", "Characters/");
            GameObject characterGameObject=GameObject.Instantiate(characterBodyPrefab);

            characterGameObject.transform.parent = slotPreview.transform;
            characterGameObject.transform.Reset();

            this.characterBody = characterGameObject.GetComponent<CharacterBody>();
            this.characterBody.PreviewMode = true;

            // Stays hidden until Assign.
            characterBody.gameObject.SetActive(false);
        }

        public CharacterBody CharacterBody
        {
            get
            {
                return this.characterBody;
            }
        }

        public Vector3 WorldPosition
        {
            get
            {
                return characterBody.transform.position;
            }
        }

        public SplitScreenSlotSelection GetSelection()
        {
            return new SplitScreenSlotSelection(this.gamepadIndex, this.Preset.Avatar);
        }

        public void Destroy()
        {
            if (this.characterBody != null) {
                GameObject.Destroy(this.characterBody.gameObject);
            }
        }


        private void CreateInputGroup()
        {
            // Created disabled; Assign binds it to the slot's device and enables it, and Free
            // disables it again. The Select axis takes the arrow keys, the D-pad, or the left
            // stick with its dead zone.
            this.InputGroup=InputManager.Instance.CreateInputGroup();
            this.InputGroup.Enabled=false;

            this.InputGroup.CreateInputList<ButtonInputState>((int)InputActions.Clear,
                new GamepadButtonInput(Buttons.ButtonB));
            this.InputGroup.AddInput<ButtonInputState>((int)InputActions.Clear,
                new KeyboardButtonInput(KeyCode.Escape));

            GamepadAxisInput joystick=new GamepadAxisInput(Stick.Left, Axis.Horizontal);
            joystick.SetDeadZone(new Gamepad.DeadZoneSetting(Gamepad.DeadZoneTypes.Axial, 0.35f, 0.15f));
            this.InputGroup.AddInput<AxisInputState>((int)InputActions.Select,
                new KeyboardAxisInput(KeyCode.LeftArrow, KeyCode.RightArrow));
            this.InputGroup.AddInput<AxisInputState>((int)InputActions.Select,
                new GamepadButtonAxisInput(Buttons.DpadLeft, Buttons.DpadRight));
            this.InputGroup.AddInput<AxisInputState>((int)InputActions.Select,
                joystick);

            this.InputGroup.AddInput<ButtonInputState>((int)InputActions.Start,
                new GamepadButtonInput(Buttons.Start));
            this.InputGroup.AddInput<ButtonInputState>((int)InputActions.Start,
                new KeyboardButtonInput(KeyCode.Space));

            this.InputGroup.AddInput<ButtonInputState>((int)InputActions.Randomize,
                new GamepadButtonInput(Buttons.ButtonX));
            this.InputGroup.AddInput<ButtonInputState>((int)InputActions.Randomize,
                new KeyboardButtonInput(KeyCode.LeftControl));
        }

        /// <summary>
        /// Steps through the screen's preset list from the current preset, wrapping at both ends. A
        /// random preset is not in the list, so IndexOf gives -1: with 5 presets, forward gives 0
        /// and backward gives (-1-1+5)%5 = 3.
        /// </summary>
        public void ChangeAvatar(bool direction)
        {
            int pi = this.screen.presetList.IndexOf(this.Preset);

            if (direction) {
                pi = (pi+1)%screen.presetList.Count;
            } else {
                pi = (pi-1+screen.presetList.Count)%screen.presetList.Count;
            }

            this.Preset = screen.presetList[pi];

            this.characterBody.SetAvatar(Preset.Avatar.Selection, false);
        }

        public void SetPreset(PlayerPreset preset)
        {
            this.Preset = preset;
            this.characterBody.SetAvatar(preset.Avatar.Selection, false);
        }


        /// <summary>
        /// Preset must not be null, because its Avatar is read to show the preview.
        /// </summary>
        public void Assign(GamepadIndex index, PlayerPreset preset)
        {
            this.gamepadIndex = index;
            this.Active = true;
            characterBody.gameObject.SetActive(true);

            this.InputGroup.SetGamepadIndex(index);
            this.InputGroup.Enabled = true;

            this.Preset = preset;

            characterBody.SetAvatar(Preset.Avatar.Selection, false);
        }

        public void Free()
        {
            this.Active = false;
            this.characterBody.gameObject.SetActive(false);

            this.InputGroup.Enabled = false;
        }
    }

    /// <summary>
    /// Adds only items whose unlock state is IsOwned for the given category and body type.
    /// </summary>
    private void FillItemList<T>(List<T> list, AvatarCustomizationCategory category, BodyTypes bodyType)
        where T:CustomizationItemDefinition
    {
        foreach (var item in CharacterManager.GetItemEnum(category, bodyType)) {
            if (FarmManager.Instance.IsUnlocked(item)==UnlockedUtils.IsUnlockedReturnValues.IsOwned) {
                list.Add(item as T);
            }
        }
    }

    /// <summary>
    /// Builds an unsaved preset with a random body type, an eye color within EyesColorList, hair
    /// and skin colors from Next(8) and a random scale. It then picks one owned body, hair and head
    /// for that body type. On a coin flip it also picks an item from the Glasses category and
    /// stores it as glasses or earrings, depending on its DecoType.
    /// </summary>
    private PlayerPreset CreateRandomPreset()
    {
        PlayerAvatar avatar=new PlayerAvatar();

        BodyTypes bodyType = GameMath.Random.NextBool() ? BodyTypes.Male : BodyTypes.Female;

        List<CharacterBodyDefinition> BodyList = new List<CharacterBodyDefinition>();
        List<CharacterHairDefinition> HairList = new List<CharacterHairDefinition>();
        List<CharacterHeadDefinition> HeadList = new List<CharacterHeadDefinition>();

        FillItemList(BodyList, AvatarCustomizationCategory.Body, bodyType);
        FillItemList(HairList, AvatarCustomizationCategory.Hair, bodyType);
        FillItemList(HeadList, AvatarCustomizationCategory.Head, bodyType);


        CharacterSelection selection = new CharacterSelection();

        selection.Features.BodyType = bodyType;
        selection.Features.EyeColor = GameMath.Random.Next(CharacterManager.EyesColorList.Count);
        selection.Features.HairColor = GameMath.Random.Next(8);
        selection.Features.SkinColor = GameMath.Random.Next(8);
        selection.Features.Scale = GameMath.Random.NextFloat();

        selection.Body = GameMath.PickOne(BodyList);
        selection.Hair = GameMath.PickOne(HairList);
        selection.Head = GameMath.PickOne(HeadList);

        if (GameMath.Random.NextBool()){
            List<CharacterHeadDecoDefinition> decoList=new List<CharacterHeadDecoDefinition>();

            FillItemList(decoList, AvatarCustomizationCategory.Glasses, bodyType);

            var deco=GameMath.PickOne(decoList);

            switch (deco.DecoType) {
                case CharacterHeadDecoTypes.Glasses:
                    selection.Glasses = deco;
                    break;
                case CharacterHeadDecoTypes.Earrings:
                    selection.Earrings = deco;
                    break;
            }
        }

        avatar.Selection.Assign(selection);

        PlayerPreset preset=new PlayerPreset(avatar,new FarmhandSelection(),Localization.Get("RandomPresetName"));

        return preset;
    }

    /// <summary>
    /// Copies the preset list and removes one occurrence of each active slot's preset, then returns
    /// the first preset left. When none is left it makes a fresh random preset. Example: with
    /// presets A, B, C and A and B in use, it returns C.
    /// </summary>
    private PlayerPreset GetNextPreset()
    {
        List<PlayerPreset> list=new List<PlayerPreset>(presetList);

        for (int i = 0; i < 4; i++) {
            if (slots[i].Active) {
                list.Remove(slots[i].Preset);
            }
        }

        if (list.Count == 0) {
            return CreateRandomPreset();
        }

        return list[0];
    }

    #region Life Cycle
    public override void Awake()
    {
        base.Awake();

        playerLabels = new TextMeshProUGUI[4];
        presetList = new List<PlayerPreset>(FarmManager.Instance.PresetList);

        for (int i = 0; i < 4; i++) {
            playerLabels[i] = PlayerPanelsRoot.transform.GetChild(i).GetComponentInChildren<TextMeshProUGUI>();
        }

    }

    /// <summary>
    /// Must be called before Start for the device to receive slot 1.
    /// </summary>
    public void Init(GamepadIndex gamepadIndex) {
        this.preassignedIndex = gamepadIndex;
    }


    /// <summary>
    /// An active slot shows arrows around the preset name, then prompts for Randomize, for Continue
    /// on slot 0 only, and for Back on slot 0 or Leave on other slots. Keyboard sprites are used
    /// when the slot's device is GamepadIndex.Invalid, and gamepad snippets otherwise.
    /// </summary>
    private void updatePlayerLabel(int slotIndex, ref int usedFreeIndices)
    {
        SplitScreenSlot slot=slots[slotIndex];

        sb.Length=0;

        if (slot.Active) {
            sb.Append(Localization.GetSpriteText("Game_ArrowLeft"));
            sb.Append(' ');
            sb.Append(slot.Preset.Name);

            sb.Append(' ');
            sb.Append(Localization.GetSpriteText("Game_ArrowRight"));

            // Adds a tint attribute to each sprite tag appended so far, here the two arrows, so
            // that they take the text color.
            sb.Replace("/>"," tint=1/>");
            sb.AppendLine();
            sb.AppendLine();

            if (slot.gamepadIndex==GamepadIndex.Invalid) {
                sb.Append(Localization.GetSpriteText("Key_LeftCtrl"));
            } else {
                sb.Append(Localization.GetSnippet("{Gamepad_ButtonX}"));
            }
            sb.Append(' ');
            sb.AppendLine(Localization.Get("Randomize"));

            if (slotIndex==0) {
                if (slot.gamepadIndex==GamepadIndex.Invalid) {
                    sb.Append(Localization.GetSpriteText("Key_Space"));
                } else {
                    sb.Append(Localization.GetSnippet("{Gamepad_Start}"));
                }
                sb.Append(' ');
                sb.AppendLine(Localization.Get("Continue"));
            }

            if (slot.gamepadIndex==GamepadIndex.Invalid) {
                sb.Append(Localization.GetSpriteText("Key_Escape"));
            } else {
                sb.Append(Localization.GetSnippet("{Gamepad_ButtonB}"));
            }
            sb.Append(' ');
            if (slotIndex==0) {
                sb.Append(Localization.Get("Back"));
            } else {
                sb.Append(Localization.Get("Leave"));
            }
        } else {
            //Gamepad don't detect keyboard and vice versa
            bool keyboardAsGamepad=false;

            // Each inactive slot claims the next unused free device through the shared counter.
            // Example: with a free list of the keyboard and one gamepad and slots 1–3 inactive,
            // slot 1 shows Enter and slot 2 the A button. Slot 3 finds nothing left and also shows
            // the A button.
            if (freeGamepadIndices.Count>usedFreeIndices) {
                keyboardAsGamepad=freeGamepadIndices[usedFreeIndices++]==GamepadIndex.Invalid;
            }

            if (keyboardAsGamepad) {
                sb.AppendFormat(Localization.Get("Press {0} to Join"),Localization.GetSpriteText("Key_Enter"));   
            } else {
                sb.AppendFormat(Localization.Get("Press {0} to Join"), Localization.GetSnippet("{Gamepad_ButtonA}"));
            }
        }

        FarmHelper.SetLabelText(playerLabels[slotIndex],sb);
    }

    private void updatePlayerLabels()
    {
        freeGamepadIndices.Clear();
        for (GamepadIndex i = GamepadIndex.Invalid; i <= Gamepad.MaxGamepadIndex; i++) {
            Gamepad g = Gamepad.Instance(i);

            // GamepadIndex.Invalid is always treated as present and listed unless a slot holds it.
            if (i==GamepadIndex.Invalid ||(g!=null && g.Connected)) {
                if (GetSlot(i)==null) {
                    freeGamepadIndices.Add(i);
                }
            }
        }
        // One counter is shared by all labels so that no two inactive labels offer the same
        // device.
        int dummy=0;
        for (int i = 0; i < this.playerLabels.Length; i++) {
            updatePlayerLabel(i,ref dummy);
        }
    }


    public override void Start()
    {
        base.Start();

        GameObject SplitScreenPreviewGO=GameObject.Find("SplitScreenPreview");

        for (int i = 0; i < 4; i++) {
            slots[i] = new SplitScreenSlot(i, SplitScreenPreviewGO,this);
        }

        // Slot 0 always goes to the main gamer's gamepad with the main preset. Slot 1 is filled
        // only when the preassigned device differs, so one device never holds two slots.
        var gamer=Lorrevia.Game.PlatformInterface.Instance.GetGamer(FarmManager.Instance.PlayerIndex);
        slots[0].Assign(gamer.MainGamepad.Value, FarmManager.Instance.MainPreset);
        if (preassignedIndex != gamer.MainGamepad.Value) {
            slots[1].Assign(preassignedIndex, GetNextPreset());
        }

        updatePlayerLabels();
    }

    /// <summary>
    /// Only active slots match, so freed slots with a stale gamepadIndex are skipped.
    /// </summary>
    private SplitScreenSlot GetSlot(GamepadIndex gi)
    {
        for (int i = 0; i < 4; i++) {
            if (slots[i].Active && slots[i].gamepadIndex==gi) {
                return slots[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the lowest index first. If slot 0 is freed by a disconnect, the next device to join
    /// takes slot 0 and, with it, the Start and Back actions.
    /// </summary>
    private SplitScreenSlot GetFreeSlot()
    {
        for (int i = 0; i < 4; i++) {
            if (!slots[i].Active) {
                return slots[i];
            }
        }

        return null;
    }

    public override void Update()
    {
        // Returning here also skips base.Update.
        if (!Interactable) {
            return;
        }
        // Input groups are updated first so the checks below read this frame's state.
        for (int i = 0; i < 4; i++) {
            slots[i].InputGroup.Update();
        }

        bool update=false;

        for (GamepadIndex i = GamepadIndex.Invalid; i <= Gamepad.MaxGamepadIndex; i++) {

            var gi = Gamepad.Instance(i);
           
            var slot=GetSlot(i);

            // A device without a slot may join: a connected gamepad by releasing A, or, when
            // Gamepad.Instance gives null, the keyboard by releasing Return, Space or keypad
            // Enter. Nothing happens if all four slots are taken.
            if (slot==null) {
                if (gi!=null) {
                    if (gi.Connected && gi.ButtonReleased(Buttons.ButtonA)) {
                        slot = GetFreeSlot();
                        if (slot != null) {
                            this.InstantiateAppearFX(slot);

                            slot.Assign(i, GetNextPreset());
                            update = true;
                        }
                    }
                } else {
                    if (UnityEngine.Input.GetKeyUp(KeyCode.Return) || UnityEngine.Input.GetKeyUp(KeyCode.Space) || UnityEngine.Input.GetKeyUp(KeyCode.KeypadEnter)) {
                        slot = GetFreeSlot();
                        if (slot != null) {
                            this.InstantiateAppearFX(slot);

                            slot.Assign(i, GetNextPreset());
                            update = true;
                        }
                    }
                }
            }
            
            // A slot assigned just above is handled in the same pass. A disconnect frees the slot;
            // otherwise the else-if chain runs at most one action per slot per frame, checking
            // Clear first.
            if (slot!=null) {
                if (gi!=null && !gi.Connected) {
                    slot.Free();
                    update = true;
                } else {
                    if (slot.InputGroup.IsReleased((int)InputActions.Clear)) {
                        // Clear on slot 0 closes the screen through PanelManager instead of
                        // freeing the slot.
                        if (slot.slotIndex!=0) {
                            this.InstantiateAppearFX(slot);

                            slot.Free();
                            update=true;
                        } else {
                            PanelManager.Instance.Pop();
                        }
                    } else if (slot.InputGroup.GetInputState<AxisInputState>((int)InputActions.Select).RepeatUp) {
                            AudioUtils.PlaySound(ChangePresetSound);
                            slot.ChangeAvatar(true);
                            update = true;
                    } else if (slot.InputGroup.GetInputState<AxisInputState>((int)InputActions.Select).RepeatDown) {
                        AudioUtils.PlaySound(ChangePresetSound);
                        slot.ChangeAvatar(false);
                        update = true;
                    } else if (slot.InputGroup.IsReleased((int)InputActions.Randomize)) {
                        AudioUtils.PlaySound(ChangePresetSound);
                        slot.SetPreset(CreateRandomPreset());
                        update=true;
                    } else if (slot.slotIndex == 0 && slot.InputGroup.IsReleased((int)InputActions.Start)) {
                        ActionStartGame();
                    }
                }
            }
        }

        // Labels are rebuilt once, after every device has been handled.
        if (update) {
            updatePlayerLabels();
        }

        base.Update();
    }


    /// <summary>
    /// Destroys each slot's preview character along with the slots.
    /// </summary>
    private void OnDestroy()
    {
        if (this.slots != null) {
            for (int i = 0; i < 4; i++) {
                this.slots[i].Destroy();
            }
            this.slots = null;
        }
    }

    #endregion

    /// <summary>
    /// Spawns the appear effect at the slot's character and routes its sound through the mixer
    /// group read from the character's CharacterAnimatorFX.
    /// </summary>
    private void InstantiateAppearFX(SplitScreenSlot slot)
    {
        var go=GameObject.Instantiate(this.AppearFX, slot.WorldPosition, Quaternion.identity);
        AudioSource source=go.GetComponent<AudioSource>();
        if (source != null) {
            source.outputAudioMixerGroup = slot.CharacterBody.GetComponent<CharacterAnimatorFX>().MixerGroup;
        }
    }


    /// <summary>
    /// Collects the selections of active slots in slot order, pushes the farm list screen and hands
    /// them to it.
    /// </summary>
    private void ActionStartGame()
    {
        var list=new List<SplitScreenSlotSelection>();

        for (int i = 0; i < 4; i++) {

            if (slots[i].Active) {
                list.Add(slots[i].GetSelection());
            }
        }

        var screenGO=PanelManager.Instance.Push("UI/Menu/FarmList");
        var screen=screenGO.GetComponent<FarmListScreen>();
        screen.SetSplitScreen(list);
        
    }

}
