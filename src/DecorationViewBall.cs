/*
 * Resets a soccer ball child and plays reset effects when a ball decoration's data changes or the
 * decoration is moved. Init subscribes to data changes only for the Ball interaction, and
 * OnDestroy unsubscribes. Both paths share a one-second throttle kept in lastResetTime.
 */
using UnityEngine;

class DecorationViewBall : DecorationView
{
    [Header("Ball Properties")]
    public GameObject ResetFxPrefab;

    SoccerBall soccerBall;
    float lastResetTime;

    protected override void Awake()
    {
        soccerBall = GetComponentInChildren<SoccerBall>();
        // Starting the throttle here means any reset in the first second after Awake is ignored.
        lastResetTime = Time.time;
        base.Awake();
    }

    public override void Init(FarmDataView farmDataView, Logic.Farm.Buildings.BaseBuilding building)
    {
        base.Init(farmDataView, building);

        Logic.Farm.Buildings.Decoration decoration = building as Logic.Farm.Buildings.Decoration;
        if (decoration != null)
        {
            switch (decoration.Definition.Interaction)
            {
                case DecorationDefinition.DecorationInteractionTypes.Ball:
                    decoration.OnDataChange += OnDataChange;
                    break;
            }
        }
    }

    protected override void OnDestroy()
    {
        if (Decoration != null)
        {
            // Removing a handler that was never added does nothing, so this also runs harmlessly
            // for other interaction types.
            Decoration.OnDataChange -= OnDataChange;
        }
        base.OnDestroy();
    }

    void OnDataChange(Logic.Farm.Buildings.Decoration.DecorationData decorationData)
    {
        switch (Decoration.Definition.Interaction)
        {
            case DecorationDefinition.DecorationInteractionTypes.Ball:

                reset();
                break;
        }
    }

    void reset()
    {
        // Drops any reset that comes less than one second after the last accepted one.
        if (Time.time - lastResetTime < 1)
        {
            return;
        }
        lastResetTime = Time.time;

        spawnFX();
        soccerBall.Reset();
    }

    void spawnFX()
    {
        if (ResetFxPrefab == null)
        {
            return;
        }
        // Spawns one effect where the ball is now and one at its starting spot, which is
        // InitialPosition offset from this view's position.
        GameObject.Instantiate(ResetFxPrefab, soccerBall.transform.position, Quaternion.identity);
        GameObject.Instantiate(ResetFxPrefab, transform.position + soccerBall.InitialPosition, Quaternion.identity);
    }

    protected override void Building_OnMoved(Logic.Farm.Buildings.BaseBuilding building)
    {
        base.Building_OnMoved(building);

        // Resets only when Awake found a SoccerBall child.
        if ( soccerBall != null )
        {
            reset();
        }
    }
}
