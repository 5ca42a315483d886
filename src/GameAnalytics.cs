/*
 * Reports gameplay events to Google Analytics through one reused EventHitBuilder. On a dedicated
 * server the constructor returns at once and leaves the builder null, which turns later logging
 * into a no-op. Otherwise it sets dimensions for online or local play, own or guest farm and the
 * two levels, and subscribes to stage and player events. Farm events are subscribed only for a
 * local farm. It then starts a session and logs "Start Game". The constructor needs the stage
 * instance, its farm data and the local player to exist.
 */
using Logic.Farm;
using Lorrevia.GameUtils;

public class GameAnalytics
{
	public GameAnalytics()
	{
		if (GameInit.Instance.DedicatedServer)
		{
			return;
		}
		this.builder = new EventHitBuilder();
		this.builder.SetCustomDimension(1, StageScript.Instance.IsOnline ? "Online" : "Local");
		this.builder.SetCustomDimension(2, StageScript.Instance.FarmData.IsLocal ? "OwnFarm" : "GuestFarm");
		this.builder.SetCustomDimension(3, StageScript.Instance.FarmData.Experience.Level.ToString());
		this.builder.SetCustomDimension(4, StageScript.Instance.LocalPlayer.Experience.Level.ToString());
		this.builder.SetCustomMetric(1, StageScript.Instance.FarmData.Experience.Level.ToString());
		this.builder.SetCustomMetric(2, StageScript.Instance.LocalPlayer.Experience.Level.ToString());
		this.builder.SetCustomMetric(3, StageScript.Instance.FarmData.WorldTicks.ToString());
		this.builder.SetEventCategory("Gameplay");
		if (StageScript.Instance.FarmData.IsLocal)
		{
			StageScript.Instance.FarmData.OnLevelUp += this.FarmData_OnLevelUp;
			StageScript.Instance.FarmData.OnItemLevelUp += this.FarmData_OnItemLevelUp;
			StageScript.Instance.FarmData.OnQuestComplete += this.FarmData_OnQuestComplete;
		}
		StageScript.Instance.OnStageFinished += this.Instance_OnStageFinished;
		StageScript.Instance.LocalPlayer.OnLevelUp += this.Player_OnLevelUp;
		this.builder.SetEventAction("Start Game");
		GoogleAnalyticsV4.getInstance().StartSession();
		GoogleAnalyticsV4.getInstance().LogEvent(this.builder);
	}

	private void FarmData_OnLevelUp(Experience obj)
	{
		this.LogEvent("Farm Level Up", (long)obj.Level);
	}

	private void Player_OnLevelUp(Experience level)
	{
		this.LogEvent("Player Level Up", (long)level.Level);
	}

	private void FarmData_OnItemLevelUp(HarvestItemDefinition item, Experience obj)
	{
	}

	private void FarmData_OnQuestComplete(Quest questComplete)
	{
		this.LogEvent("Quest Complete", null, 1L);
	}

	private void Instance_OnStageFinished()
	{
		// The session is stopped before the StageFinished event is logged.
		GoogleAnalyticsV4.getInstance().StopSession();
		this.LogEvent("StageFinished", null, 1L);
	}

	private void LogEvent(string action, long value)
	{
		this.LogEvent(action, null, value);
	}

	private void LogEvent(string action, string label = null, long value = 1L)
	{
		// Also skips logging once the stage, the local player or the farm data is gone.
		if (this.builder == null || !BaseStageScript.HasInstance || !StageScript.Instance.HasLocalPlayer || StageScript.Instance.FarmData == null)
		{
			return;
		}
		// The builder is reused, so the level and tick entries are overwritten in place.
		// Dimensions 1 and 2 keep their values from construction.
		this.builder.GetCustomMetrics()[1] = StageScript.Instance.FarmData.Experience.Level.ToString();
		this.builder.GetCustomMetrics()[2] = StageScript.Instance.LocalPlayer.Experience.Level.ToString();
		this.builder.GetCustomMetrics()[3] = StageScript.Instance.FarmData.WorldTicks.ToString();
		this.builder.GetCustomDimensions()[3] = StageScript.Instance.FarmData.Experience.Level.ToString();
		this.builder.GetCustomDimensions()[4] = StageScript.Instance.LocalPlayer.Experience.Level.ToString();
		this.builder.SetEventAction(action);
		// A null label is sent as an empty label.
		if (label == null)
		{
			label = string.Empty;
		}
		this.builder.SetEventLabel(label);
		this.builder.SetEventValue(value);
		GoogleAnalyticsV4.getInstance().LogEvent(this.builder);
	}

	private EventHitBuilder builder;
}
