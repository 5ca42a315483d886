/*
 * Registers the network message handlers for FWFNetworkLogicBehaviour with Unity's UNET layer. It
 * also supplies the behaviour's state serialization and a small house-tile record. The static
 * constructor handles each of the 32 command ids and 36 RPC ids declared below. For each one it
 * assigns the id field and then, on the next line, registers that id with its invoke delegate, so
 * each field is set before it is read. Commands are calls a client sends to be run on the server,
 * and client RPCs are calls the server sends to be run on clients. On the receiving side, the
 * registered delegate is what turns an incoming id back into a call.
 */
using System;
using Logic.Farm;
using Lorrevia.Utils;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public partial class FWFNetworkLogicBehaviour : NetworkBehaviour
{
    // The message ids that the static constructor assigns and registers.
    private static int kCmdCmdAbandonQuest, kCmdCmdPinQuest, kCmdCmdUnpinQuest, kCmdCmdStartWork;
    /// <summary>
    /// Each of these fields holds 0 until the static constructor runs. The number assigned there is
    /// what a message carries to pick its handler on the receiving peer, so a given id has to be
    /// the same on every peer that runs this behaviour.
    /// </summary>
    private static int kCmdCmdStartWorkHouse, kCmdCmdPerformWork, kCmdCmdPerformWorkHouse, kCmdCmdEndWork;
    private static int kCmdCmdJumpFence, kCmdCmdStartGesture, kCmdCmdStartDecorationGesture;
    private static int kCmdCmdEndGesture, kCmdCmdSendEnterHouse, kCmdCmdSendExitHouse, kCmdCmdSetRoomMaterial;
    private static int kCmdCmdTeleport, kCmdCmdSetSignData, kCmdCmdSetFlagData, kCmdCmdStartRecipe;
    private static int kCmdCmdSetPlanterData, kCmdCmdSendSignGuestBook, kCmdCmdEmptyFarm;
    private static int kCmdCmdInteractionTrigger, kCmdCmdResetBall, kCmdCmdFarmhandStartWork;
    private static int kCmdCmdFarmhandIdle, kCmdCmdFarmhandPerformWork, kCmdCmdFarmhandGoToTile;
    private static int kCmdCmdFarmhandTeleport, kCmdCmdFarmhandStartTeleport, kCmdCmdFarmhandJumpFence;
    private static int kCmdCmdHouseInteractionTrigger;
    /// <summary>
    /// RPC ids. 32 of them share an action name with a command id above. Tick, SanityCheck,
    /// SetPermissions and SetCustomPermissions exist only as RPCs and have no command field.
    /// </summary>
    private static int kRpcRpcTick, kRpcRpcSanityCheck, kRpcRpcAbandonQuest, kRpcRpcPinQuest;
    private static int kRpcRpcUnpinQuest, kRpcRpcSetPermissions, kRpcRpcSetCustomPermissions;
    private static int kRpcRpcStartWork, kRpcRpcStartWorkHouse, kRpcRpcPerformWork, kRpcRpcPerformWorkHouse;
    private static int kRpcRpcEndWork, kRpcRpcJumpFence, kRpcRpcStartGesture, kRpcRpcStartDecorationGesture;
    private static int kRpcRpcEndGesture, kRpcRpcSendEnterHouse, kRpcRpcSendExitHouse, kRpcRpcSetRoomMaterial;
    private static int kRpcRpcTeleport, kRpcRpcSetSignData, kRpcRpcSetFlagData, kRpcRpcStartRecipe;
    private static int kRpcRpcSetPlanterData, kRpcRpcSendSignGuestBook, kRpcRpcEmptyFarm;
    private static int kRpcRpcInteractionTrigger, kRpcRpcResetBall, kRpcRpcFarmhandStartWork;
    private static int kRpcRpcFarmhandIdle, kRpcRpcFarmhandPerformWork, kRpcRpcFarmhandGoToTile;
    private static int kRpcRpcFarmhandTeleport, kRpcRpcFarmhandStartTeleport, kRpcRpcFarmhandJumpFence;
    private static int kRpcRpcHouseInteractionTrigger;

    /// <summary>
    /// Runs once, before the type is first used, so every delegate is registered before any
    /// instance exists or any static member is touched. Each pair of lines assigns an id and then
    /// registers it; swapping the two lines would register the field's default of 0 instead of the
    /// intended number. Every call passes typeof(FWFNetworkLogicBehaviour) as the invoking class,
    /// which ties each delegate to this behaviour type.
    /// </summary>
    static FWFNetworkLogicBehaviour()
    {
        // Worked pair: kCmdCmdAbandonQuest becomes -1945948411, while kRpcRpcAbandonQuest further
        // down becomes -1862516261. The command and the RPC for the same action are therefore two
        // separate registrations with different numbers, and changing one leaves the other
        // untouched.
        kCmdCmdAbandonQuest = -1945948411;
        // RegisterCommandDelegate reads the field's value at this moment, which is why this call
        // comes after the assignment. The delegate receives the target behaviour and a
        // NetworkReader for the message body when the command arrives.
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdAbandonQuest, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdAbandonQuest));
        kCmdCmdPinQuest = -1440887835;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdPinQuest, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdPinQuest));
        kCmdCmdUnpinQuest = -51598466;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdUnpinQuest, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdUnpinQuest));
        // Player work commands: start, perform and end, with House variants of start and perform.
        // There is no separate house variant of EndWork among the registrations.
        kCmdCmdStartWork = 1436570107;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdStartWork, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdStartWork));
        kCmdCmdStartWorkHouse = 392530405;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdStartWorkHouse, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdStartWorkHouse));
        kCmdCmdPerformWork = 2134942586;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdPerformWork, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdPerformWork));
        kCmdCmdPerformWorkHouse = 50810822;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdPerformWorkHouse, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdPerformWorkHouse));
        kCmdCmdEndWork = -1639191564;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdEndWork, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdEndWork));
        // A single fence-jump command; the farmhand version is registered separately further down
        // with its own id.
        kCmdCmdJumpFence = -67580917;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdJumpFence, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdJumpFence));
        // Gesture commands: a plain start, a decoration start, and one end. There is no separate
        // decoration end among these registrations.
        kCmdCmdStartGesture = 205779487;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdStartGesture, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdStartGesture));
        kCmdCmdStartDecorationGesture = -58517553;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdStartDecorationGesture, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdStartDecorationGesture));
        kCmdCmdEndGesture = -977868410;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdEndGesture, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdEndGesture));
        // Entering and leaving a house are two distinct commands, followed by the room material
        // setter, each with its own id.
        kCmdCmdSendEnterHouse = 965527144;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdSendEnterHouse, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdSendEnterHouse));
        kCmdCmdSendExitHouse = -1194145438;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdSendExitHouse, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdSendExitHouse));
        kCmdCmdSetRoomMaterial = 1655763468;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdSetRoomMaterial, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdSetRoomMaterial));
        // Teleport is registered here for the player. The farmhand has both a Teleport and a
        // StartTeleport command further down.
        kCmdCmdTeleport = 1941411523;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdTeleport, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdTeleport));
        // Data setters for signs, flags, recipes and planters, plus the guest book, follow the
        // same assign-then-register pattern. Each has an RPC of the same action name registered
        // later.
        kCmdCmdSetSignData = 1620824817;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdSetSignData, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdSetSignData));
        kCmdCmdSetFlagData = -1371568864;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdSetFlagData, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdSetFlagData));
        kCmdCmdStartRecipe = 1706544632;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdStartRecipe, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdStartRecipe));
        kCmdCmdSetPlanterData = 198359032;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdSetPlanterData, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdSetPlanterData));
        kCmdCmdSendSignGuestBook = 1467801700;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdSendSignGuestBook, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdSendSignGuestBook));
        // Farm-wide and object commands: EmptyFarm, InteractionTrigger and ResetBall, each
        // registered as its own entry.
        kCmdCmdEmptyFarm = 2145367691;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdEmptyFarm, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdEmptyFarm));
        kCmdCmdInteractionTrigger = -571701026;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdInteractionTrigger, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdInteractionTrigger));
        kCmdCmdResetBall = 1294052182;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdResetBall, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdResetBall));
        // Farmhand commands, seven in all. They echo the player's start work, perform work, jump
        // fence and teleport, and add Idle, GoToTile and StartTeleport.
        kCmdCmdFarmhandStartWork = -1586264618;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdFarmhandStartWork, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdFarmhandStartWork));
        kCmdCmdFarmhandIdle = 2115500721;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdFarmhandIdle, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdFarmhandIdle));
        kCmdCmdFarmhandPerformWork = 588663957;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdFarmhandPerformWork, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdFarmhandPerformWork));
        kCmdCmdFarmhandGoToTile = -1255420114;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdFarmhandGoToTile, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdFarmhandGoToTile));
        kCmdCmdFarmhandTeleport = 319880072;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdFarmhandTeleport, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdFarmhandTeleport));
        kCmdCmdFarmhandStartTeleport = -1158558864;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdFarmhandStartTeleport, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdFarmhandStartTeleport));
        kCmdCmdFarmhandJumpFence = 1204551654;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdFarmhandJumpFence, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdFarmhandJumpFence));
        // Last of the 32 command registrations. Adding a command means adding a field above, then
        // an assignment and registration here, with the same id on every peer.
        kCmdCmdHouseInteractionTrigger = -907296786;
        NetworkBehaviour.RegisterCommandDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kCmdCmdHouseInteractionTrigger, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeCmdCmdHouseInteractionTrigger));
        // RPC registrations begin here and use RegisterRpcDelegate. The delegate type is still
        // NetworkBehaviour.CmdDelegate, because command and RPC invokers take the same two
        // arguments.
        kRpcRpcTick = -868432373;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcTick, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcTick));
        // Like Tick above and the two permission RPCs below, SanityCheck has no command
        // counterpart in this constructor.
        kRpcRpcSanityCheck = -95303508;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcSanityCheck, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcSanityCheck));
        kRpcRpcAbandonQuest = -1862516261;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcAbandonQuest, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcAbandonQuest));
        kRpcRpcPinQuest = -1492272709;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcPinQuest, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcPinQuest));
        kRpcRpcUnpinQuest = 2107145172;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcUnpinQuest, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcUnpinQuest));
        // Two permission RPCs, plain and custom, registered back to back with different ids.
        kRpcRpcSetPermissions = 1268314544;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcSetPermissions, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcSetPermissions));
        kRpcRpcSetCustomPermissions = 675388543;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcSetCustomPermissions, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcSetCustomPermissions));
        // From here the RPC list follows the same action order as the command list, from StartWork
        // through HouseInteractionTrigger.
        kRpcRpcStartWork = -156360987;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcStartWork, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcStartWork));
        kRpcRpcStartWorkHouse = -1033552069;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcStartWorkHouse, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcStartWorkHouse));
        kRpcRpcPerformWork = 336518628;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcPerformWork, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcPerformWork));
        kRpcRpcPerformWorkHouse = -319879268;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcPerformWorkHouse, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcPerformWorkHouse));
        kRpcRpcEndWork = 1130097502;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcEndWork, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcEndWork));
        kRpcRpcJumpFence = -1660512011;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcJumpFence, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcJumpFence));
        kRpcRpcStartGesture = 289211637;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcStartGesture, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcStartGesture));
        kRpcRpcStartDecorationGesture = 1778063141;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcStartDecorationGesture, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcStartDecorationGesture));
        kRpcRpcEndGesture = 1180875228;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcEndGesture, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcEndGesture));
        kRpcRpcSendEnterHouse = -460555330;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcSendEnterHouse, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcSendEnterHouse));
        kRpcRpcSendExitHouse = 1392251212;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcSendExitHouse, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcSendExitHouse));
        kRpcRpcSetRoomMaterial = 396879734;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcSetRoomMaterial, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcSetRoomMaterial));
        kRpcRpcTeleport = 1890026649;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcTeleport, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcTeleport));
        kRpcRpcSetSignData = -177599141;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcSetSignData, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcSetSignData));
        kRpcRpcSetFlagData = 1124974474;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcSetFlagData, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcSetFlagData));
        kRpcRpcStartRecipe = -91879326;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcStartRecipe, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcStartRecipe));
        kRpcRpcSetPlanterData = -1227723442;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcSetPlanterData, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcSetPlanterData));
        kRpcRpcSendSignGuestBook = -1433656498;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcSendSignGuestBook, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcSendSignGuestBook));
        kRpcRpcEmptyFarm = 552436597;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcEmptyFarm, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcEmptyFarm));
        kRpcRpcInteractionTrigger = -322591948;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcInteractionTrigger, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcInteractionTrigger));
        kRpcRpcResetBall = -298878912;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcResetBall, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcResetBall));
        // Farmhand RPCs, seven in all, one for each farmhand command registered above.
        kRpcRpcFarmhandStartWork = -192755520;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcFarmhandStartWork, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcFarmhandStartWork));
        kRpcRpcFarmhandIdle = -2096034425;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcFarmhandIdle, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcFarmhandIdle));
        kRpcRpcFarmhandPerformWork = -278889217;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcFarmhandPerformWork, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcFarmhandPerformWork));
        kRpcRpcFarmhandGoToTile = -1626110204;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcFarmhandGoToTile, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcFarmhandGoToTile));
        kRpcRpcFarmhandTeleport = -50810018;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcFarmhandTeleport, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcFarmhandTeleport));
        kRpcRpcFarmhandStartTeleport = -1653503654;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcFarmhandStartTeleport, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcFarmhandStartTeleport));
        kRpcRpcFarmhandJumpFence = -1696906544;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcFarmhandJumpFence, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcFarmhandJumpFence));
        // Closes the 36 RPC registrations and mirrors the last command registration.
        kRpcRpcHouseInteractionTrigger = 192129880;
        NetworkBehaviour.RegisterRpcDelegate(typeof(FWFNetworkLogicBehaviour), FWFNetworkLogicBehaviour.kRpcRpcHouseInteractionTrigger, new NetworkBehaviour.CmdDelegate(FWFNetworkLogicBehaviour.InvokeRpcRpcHouseInteractionTrigger));
        // Adds the behaviour's name with channel 0 to the table NetworkCRC keeps for the script
        // check between client and server. It runs after every delegate is registered.
        NetworkCRC.RegisterBehaviour("FWFNetworkLogicBehaviour", 0);
    }

    /// <summary>
    /// Always returns false, from default(bool), and writes nothing to the writer. UNET therefore
    /// sees no changed state from this behaviour in spawn or update packets.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool flag = default(bool);
        return flag;
    }

    /// <summary>
    /// Reads nothing, matching OnSerialize. If OnSerialize ever writes fields, this must read the
    /// same fields in the same order, or the data that follows is misread.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }

    /// <summary>
    /// Flat, serializable record of a house tile: the owning building's id plus the tile's two
    /// coordinates.
    /// </summary>
    [Serializable]
    public struct HouseTileData
    {
        /// <summary>
        /// The coordinates are kept as two ints, and Value rebuilds an Int2 from them each time it
        /// is read. For example, tile (3, 7) is stored as valueX 3 and valueY 7, and Value returns
        /// new Int2(3, 7).
        /// </summary>
        public uint houseId;
        public int valueX;
        public int valueY;

        /// <summary>
        /// Copies houseTile.HouseData.Building.Id and the x and y of houseTile.Tile. Any of those
        /// references being null throws before the struct is filled.
        /// </summary>
        public HouseTileData(Logic.Farm.House.HouseTile houseTile)
        {
            houseId = houseTile.HouseData.Building.Id;
            valueX = houseTile.Tile.x;
            valueY = houseTile.Tile.y;
        }

        /// <summary>
        /// Read-only view of houseId; it returns the same number stored by the constructor.
        /// </summary>
        public uint BuildingId
        {
            get { return houseId; }
        }

        /// <summary>
        /// A new Int2 is built on every call, so changing the returned value does not change valueX
        /// or valueY.
        /// </summary>
        public Int2 Value
        {
            get { return new Int2(valueX, valueY); }
        }
    }
}
