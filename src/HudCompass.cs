/*
 * Draws a compass strip along which each mark is a slider made from SliderMarkPrefab. A mark's
 * value places it by the angle between the camera's forward direction and the mark's target, both
 * flattened to the horizontal XZ plane. Start creates eight fixed direction marks and adds a mark
 * for each fuel-refilling building, whether it already exists or is placed later. A coroutine
 * updates the marks about 30 times a second and drops marks whose building was removed. A
 * CanvasGroup's alpha hides the compass when the game config turns it off or the player is inside
 * a house.
 */
using System.Collections;
using System.Collections.Generic;
using Logic.Farm.Buildings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HudCompass : HudOwner
{
    private CanvasGroup canvas;

    private List<CompassMark> markList;
    
    public GameObject SliderMarkPrefab;

    private GameObject refObj;

    private bool compassEnabled = true;

    /// <summary>
    /// The player's controller camera becomes the reference for every mark's angle. House
    /// transitions repeat the settings check so the compass hides indoors.
    /// </summary>
    public override void SetPlayer(LocalPlayerScript player)
    {
        base.SetPlayer(player);
        refObj = player.Controller.Camera.gameObject;
        player.OnBeginHouseTransition += houseTransitionCheck;
        player.OnEndHouseTransition += houseTransitionCheck;
    }

    private void houseTransitionCheck(PlayerScript arg1, bool arg2)
    {
        OnSettingsChanged();
    }

    void OnSettingsChanged()
    {
        // Hiding sets alpha to 0 instead of deactivating the object, so the coroutine keeps
        // running but skips updates while hidden.
        compassEnabled = Config.GameConfig.GameConfigSection.Compass;
        if (player != null)
        {
            compassEnabled = compassEnabled && !player.IsInHouse;
        }
        if (canvas != null)
        {
            canvas.alpha = compassEnabled ? 1 : 0;
        }
    }

    protected override void Start()
    {
        base.Start();
        canvas = GetComponent<CanvasGroup>();

        // If SetPlayer has not run before Start, the stage's local player camera is used instead.
        if (refObj == null && StageScript.Instance.HasLocalPlayer)
        {
            refObj = StageScript.Instance.LocalPlayer.Controller.Camera.gameObject;
        }

		markList = new List<CompassMark>();
        // Directions are in the XZ plane, so Vector2.up means world +Z (north) and Vector2.right
        // means +X (east). The diagonals need no normalizing because only the angle is used.
        markList.Add(new CompassMarkDirection(createMarkSlider(),  Vector2.right, "CompassEast"));
        markList.Add(new CompassMarkDirection(createMarkSlider(), -Vector2.right, "CompassWest"));
        markList.Add(new CompassMarkDirection(createMarkSlider(),  Vector2.up, "CompassNorth"));
        markList.Add(new CompassMarkDirection(createMarkSlider(), -Vector2.up, "CompassSouth"));
        markList.Add(new CompassMarkDirection(createMarkSlider(), new Vector2(-1, 1), "CompassNorthWest"));
        markList.Add(new CompassMarkDirection(createMarkSlider(), new Vector2(1, 1), "CompassNorthEast"));
        markList.Add(new CompassMarkDirection(createMarkSlider(), new Vector2(-1, -1), "CompassSouthWest"));
        markList.Add(new CompassMarkDirection(createMarkSlider(), new Vector2(1, -1), "CompassSouthEast"));

        OnSettingsChanged();

        // Buildings that already exist go through the same handler as buildings placed later.
        StageScript.Instance.FarmData.OnBuildingPlaced += BuildingPlaced;
        foreach(var building in StageScript.Instance.FarmData.Buildings)
		{
            BuildingPlaced(building);
		}

        // Unity calls OnEnable before Start, while markList is still null, so this explicit call
        // is what first starts the update coroutine.
        OnEnable();
    }

    void BuildingPlaced(BaseBuilding baseBuilding)
	{
        if(baseBuilding is Building building)
		{
            // Only RefillFuel buildings get a mark, labelled from the "{Fuel}" snippet; the other
            // interactions add nothing.
            switch(building.Definition.Interaction)
			{
                case BuildingDefinition.BuildingInteractions.Storage:
                    break;
                case BuildingDefinition.BuildingInteractions.BoostIncome:
                    break;
                case BuildingDefinition.BuildingInteractions.Teleport:
                    break;
                case BuildingDefinition.BuildingInteractions.SellGold:
                    break;
                case BuildingDefinition.BuildingInteractions.RefillFuel:
                    markList.Add(new CompassMarkBuilding(createMarkSlider(), baseBuilding, Localization.GetSnippet("{Fuel}")));
                    break;
                case BuildingDefinition.BuildingInteractions.PayFarmhands:
                    break;
            }
		}
	}

	private void OnDestroy()
	{
        if (StageScript.HasInstance && StageScript.Instance.FarmData != null)
            StageScript.Instance.FarmData.OnBuildingPlaced -= BuildingPlaced;

        if (markList != null)
        {
            foreach (var mark in markList)
            {
                mark.OnDestroy();
            }
            markList.Clear();
        }
	}

	private Slider createMarkSlider()
    {
        var markObject = Instantiate(SliderMarkPrefab, transform);
        // Index 1 puts each new mark right after the first child. Newer marks therefore sit before
        // older ones, and all marks draw beneath the children that follow them.
        markObject.transform.SetSiblingIndex(1);
        var markSlider = markObject.GetComponent<Slider>();
        return markSlider;
    }
    
    /// <summary>
    /// Reapplies localized text. Only direction marks override OnEnable, so building labels keep
    /// the text they were created with.
    /// </summary>
    public void OnLocalize()
    {
        foreach (var mark in markList)
        {
            mark.OnEnable();
        }
    }
    
    /// <summary>
    /// Waits one frame, then loops every 1/30 second of real time, so time scale has no effect on
    /// it. While alpha is 0 nothing is updated.
    /// </summary>
    private IEnumerator delayedUpdate()
    {
        var byRef = true;
        yield return null;

        while (true)
        {
            if (canvas.alpha > 0)
            {
                var invalidate = false;
                foreach (var mark in markList)
                {
					if (mark.IsValid)
                    {
                        mark.Update(refObj);
                    }
                    else
                    {
                        invalidate |= byRef;
                    }
                }

                // If any mark was invalid, the list is rebuilt: valid marks are kept and the rest
                // have their sliders destroyed. A new list replaces the old one, so nothing is
                // removed while it is being iterated.
                if (invalidate)
                {
                    var newList = new List<CompassMark>();
					foreach (var mark in markList)
					{
                        if (mark.IsValid)
                        {
                            newList.Add(mark);
                        } 
                        else
						{
                            mark.OnDestroy();
						}
					}
                    markList = newList;
                }
            }
            yield return new WaitForSecondsRealtime(0.033333335f);
        }
    }

    private void OnDisable()
    {
        // Unity stops a GameObject's coroutines when it is deactivated; clearing the handle lets
        // OnEnable start a fresh one.
        updateCoroutine = null;
    }

    private void OnEnable()
    {
        if (markList == null)
            return;

        if (updateCoroutine == null)
        {
            updateCoroutine = StartCoroutine(delayedUpdate());
        }
    }

    private Coroutine updateCoroutine;

	private abstract class CompassMark
    {
        protected Slider slider;
        private TextMeshProUGUI label;
        private Image thumbImage;

        public CompassMark(Slider slider)
        {
            this.slider = slider;
            this.label = slider.GetComponentInChildren<TextMeshProUGUI>();
            this.thumbImage = slider.GetComponentInChildren<Image>();
        }

        private bool isValid = true;
        public bool IsValid { get { return isValid; } }
        public void Invalidate() { isValid = false; }

        public void SetText(string text)
        {
            FarmHelper.SetLabelText(label, text);
        }

        public void SetThumbColor(Color color)
        {
            thumbImage.color = color;
        }

        public abstract Vector2 GetTargetDirection(GameObject refObj);

        public virtual void OnEnable() {}

        public virtual void Update(GameObject refObj)
        {
            if (refObj == null || slider == null)
                return;

            var pointTargetDirection = GetTargetDirection(refObj);

            var pointSourceDirection = refObj.transform.forward._XZ();
            // Dividing by 50 maps ±50 degrees onto -1..1, and outside that range the slider is
            // hidden. For example, 25 degrees gives 0.5, then 0.75 after shifting, so the value is
            // 0.25; -50 degrees gives a value of 1.
            var signedAngle = Vector2.SignedAngle(pointSourceDirection, pointTargetDirection);
            signedAngle /= 50;

            slider.gameObject.SetActive(signedAngle.Between(-1, 1));
            if (slider.gameObject.activeSelf)
            {
                signedAngle = (signedAngle + 1) / 2;
                slider.value = 1 - signedAngle;
            }
        }
        
		public virtual void OnDestroy()
		{
            // The slider is nulled after Destroy, so later calls do nothing and the base Update
            // returns early.
            if (slider != null)
            {
                Destroy(slider.gameObject);
                slider = null;
            }
		}
	}

	private class CompassMarkDirection : CompassMark
    {
        Vector2 direction;
        string text;

        public CompassMarkDirection(Slider slider, Vector2 direction, string text) : base(slider)
        {
            this.direction = direction;
            this.text = text;
            OnEnable();
        }

        public override void OnEnable()
        {
            SetText(Localization.Get(text, true));
        }

        public override Vector2 GetTargetDirection(GameObject refObj)
        {
            return direction;
        }
    }

    private abstract class CompassMarkPosition : CompassMark
    {
        public CompassMarkPosition(Slider slider) : base(slider) { }

        /// <summary>
        /// Targets farther than this many world units are hidden; the setter clamps negative values
        /// to 0.
        /// </summary>
        private float maxDistance = 40;
		public float MaxDistance 
        { 
            get => maxDistance; 
            set => maxDistance = Mathf.Max(0, value); 
        }

        public abstract Vector2 GetTargetPosition();

        public override Vector2 GetTargetDirection(GameObject refObj)
        {
            Vector2 direction = GetTargetPosition() - refObj.transform.position._XZ();
            if(direction.sqrMagnitude > maxDistance * maxDistance)
            {
                // Out of range, the direction becomes the camera's backward vector; its 180-degree
                // angle falls outside ±50, so the mark is hidden.
                direction = -refObj.transform.forward._XZ();
            }

            return direction.normalized;
        }

        public override void Update(GameObject refObj)
        {
            // With the default of 40, a target 30 units away (900 < 1600) is processed, and one 50
            // away (2500 > 1600) is hidden at once.
            if (refObj != null && (GetTargetPosition() - refObj.transform.position._XZ()).sqrMagnitude
                > maxDistance * maxDistance)
            {
                slider.gameObject.SetActive(false);
                return;
            }

            base.Update(refObj);
        }
    }

    private class CompassMarkBuilding : CompassMarkPosition
    {
        BaseBuilding building;

        public CompassMarkBuilding(Slider slider, BaseBuilding building, string text) : base(slider)
        {
            this.building = building;
            // Removing the building invalidates the mark. The compass coroutine then drops it and
            // calls OnDestroy, which unsubscribes from the building.
            building.OnRemoved += BuildingRemoved;
            SetText(text);
        }

		public override void OnDestroy()
		{
			building.OnRemoved -= BuildingRemoved;
            base.OnDestroy();
        }

		private void BuildingRemoved(BaseBuilding building)
		{
            Invalidate();
		}

		public override Vector2 GetTargetPosition()
        {
            return building.WorldPosition._XZ();
        }
    }
}
