/*
 * Exposes debug console commands and replicates some of them from the server to clients. Init
 * scans this type's public methods for the ConsoleCommand marker and registers each one that takes
 * no arguments or a single string with the console under its upper-cased name. Most commands
 * return early unless this peer is the server, and many act on the local player's target, falling
 * back to the controlled object. InternalDisableAI and InternalSetSimulatedLag replicate by
 * caching the command name and argument and then sending a reliable service message whose payload
 * WriteReliableMessageToClientData fills from that cache. Clients look the method up by name and
 * invoke it in ReadReliableMessageFromServerData.
 */
using UnityEngine;
using System;
using System.Reflection;
using Lidgren.Network;
using DevConsole;
using Console = DevConsole.Console;

public class ConsoleService : GameService
{
    /// <summary>
    /// ReplicateCommandToClients sets these just before the send, and
    /// WriteReliableMessageToClientData reads them back during that same call, so they only ever
    /// carry the most recent replicated command and its raw argument.
    /// </summary>
    private string cachedConsoleCommand;
    private string cachedConsoleCommandArgument;

    /// <summary>
    /// Assigned in Init; a second instance replaces the first after the error is logged.
    /// </summary>
    public static ConsoleService Instance
    {
        get;
        private set;
    }

    protected override void Init()
    {
        base.Init();

        if (Instance != null)
            LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + this);

        Instance = this;

        // With no binding flags, GetMethods returns only public methods (instance, static and
        // inherited), so only public attributed methods become console commands. The private
        // Internal helpers are reached only through replication.
        MethodInfo[] functions = GetType().GetMethods();

        foreach (MethodInfo info in functions)
        {
            // Passing false ignores inheritance, so the marker must sit on the method itself.
            if (info.GetCustomAttributes(typeof(ConsoleCommand), false).Length > 0)
            {
                ParameterInfo[] parameters = info.GetParameters();

                // Registered under the upper-cased method name, e.g. SpawnAtCursor becomes
                // SPAWNATCURSOR, with the delegate bound to this instance.
                if (parameters.Length == 0)
                {
                    // No function arguments, add a command with a "NoArgs" delegate.
                    Console.AddCommand(info.Name.ToUpper(), Delegate.CreateDelegate(typeof(Command.NoArgs), this, info) as Command.NoArgs);
                }
                else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(string))
                {
                    // 1 string function argument, add a command with an "OneStringArg" delegate.
                    Console.AddCommand(info.Name.ToUpper(), Delegate.CreateDelegate(typeof(Command.OneStringArg), this, info) as Command.OneStringArg);
                }
                else
                    LogService.Instance.Log(ELogChannel.Warning, info.Name + " console command cannot have more than 1 function argument.");
            }
        }
    }

    /// <summary>
    /// Marker attribute with no data; Init registers methods that carry it.
    /// </summary>
    public class ConsoleCommand : Attribute
    {
        public ConsoleCommand()
        {
        }
    }

    /// <summary>
    /// Has effect only on the server; on a client the call does nothing. The fields must be set
    /// before SendReliableMessageToClients, because that call writes the payload synchronously
    /// through WriteReliableMessageToClientData.
    /// </summary>
    private void ReplicateCommandToClients(string commandName, string argument)
    {
        if (NetworkService.Instance.IsServer)
        {
            cachedConsoleCommand = commandName;
            cachedConsoleCommandArgument = argument;
            SendReliableMessageToClients((byte)ReliableMessage.EMessageType.ExecuteConsoleCommand);
        }
    }

    /// <summary>
    /// Writes the cached name and then the argument, whatever the messageID;
    /// ReadReliableMessageFromServerData reads them back in the same order.
    /// </summary>
    protected override void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
    {
        if (msg != null)
        {
            msg.Write(cachedConsoleCommand);
            msg.Write(cachedConsoleCommandArgument);
        }
    }

    public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
    {
        if (msg != null)
        {
            string consoleCommand = msg.ReadString();
            string argument = msg.ReadString();

            if (!string.IsNullOrEmpty(consoleCommand))
            {
                // Unlike Init, this search includes non-public and static methods, which is what
                // lets the private InternalDisableAI and InternalSetSimulatedLag run on clients.
                // It does not check for the ConsoleCommand attribute.
                MethodInfo[] functions = GetType().GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                foreach (MethodInfo info in functions)
                {
                    // Case-insensitive name match. The first method with a matching name and a
                    // zero-argument or single-string signature is invoked; overloads with other
                    // signatures are skipped.
                    if (info.Name.ToLower() == consoleCommand.ToLower())
                    {
                        ParameterInfo[] parameters = info.GetParameters();

                        if (parameters.Length == 0)
                        {
                            info.Invoke(this, null);
                            break;
                        }
                        else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(string))
                        {
                            info.Invoke(this, new object[] { argument });
                            break;
                        }
                    }
                }
            }
        }
    }

    #region Console Functions

    /// <summary>
    /// Argument is "prefabSubstring [faction]" separated by single spaces. For example, "fighter
    /// red" spawns the first registry prefab whose lower-cased name contains "fighter" and sets its
    /// faction to "red". Server only.
    /// </summary>
    [ConsoleCommand]
    public void SpawnAtCursor(string argument)
    {
        // Only the server can execute this command.
        if (!NetworkService.Instance.IsServer)
            return;

        if (string.IsNullOrEmpty(argument))
            return;

        if (Camera.main)
        {
            // The cursor is projected onto the horizontal plane through the origin (y = 0). If the
            // ray is parallel to the plane or points away from it, Raycast returns false and
            // nothing spawns.
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            float hitDistance;

            if (plane.Raycast(mouseRay, out hitDistance))
            {
                Vector3 position = mouseRay.GetPoint(hitDistance);
                string prefabArgument = null;
                string factionArgument = null;
                // Split on a non-empty string returns at least one element, so prefabArgument is
                // always set below. A double space, as in "fighter  red", yields an empty second
                // token, and the faction is left unchanged.
                string[] arguments = argument.Split(' ');
                
                if (arguments.Length >= 2)
                {
                    prefabArgument = arguments[0].ToLower();
                    factionArgument = arguments[1];
                }
                else if (arguments.Length == 1)
                    prefabArgument = arguments[0].ToLower();

                GameObject[] prefabs = PrefabRegistryService.Instance.GetPrefabs<GameObject>();

                foreach (GameObject prefab in prefabs)
                {
                    if (prefab != null && !string.IsNullOrEmpty(prefab.name) && prefab.name.ToLower().Contains(prefabArgument.ToLower()))
                    {
                        // The spawn keeps the cursor's x and z but takes the prefab's own height.
                        position.y = prefab.transform.position.y;
                        GameObject result = GameManager.Instance.InstantiateGameObject(prefab, position, Quaternion.identity, true);
                        
                        if (result != null)
                        {
                            FactionComponent factionComponent = result.GetComponent<FactionComponent>();

                            if (factionComponent != null && !string.IsNullOrEmpty(factionArgument))
                                factionComponent.SetFaction(factionArgument);
                        }

                        // Only the first matching prefab in registry order is spawned.
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles invincibility on the local player's controlled object itself, never on its target,
    /// and reports the new state.
    /// </summary>
    [ConsoleCommand]
    public void God()
    {
        // Only the server can execute this command.
        if (!NetworkService.Instance.IsServer)
            return;

        Player localPlayer = PlayerService.Instance.LocalPlayer;

        if (localPlayer != null && localPlayer.Controlled != null)
        {
            DamageComponent damageComponent = localPlayer.Controlled.GetComponent<DamageComponent>();

            if (damageComponent != null)
            {
                damageComponent.Invincible = !damageComponent.Invincible;
                Console.Log(damageComponent.Invincible ? "God mode enabled" : "God mode disabled", Color.yellow);
            }
        }
    }

    /// <summary>
    /// Toggles AI perceptibility on the controlled object; the message reads the other way round
    /// because cloaked means not perceptible.
    /// </summary>
    [ConsoleCommand]
    public void Cloak()
    {
        // Only the server can execute this command.
        if (!NetworkService.Instance.IsServer)
            return;

        Player localPlayer = PlayerService.Instance.LocalPlayer;

        if (localPlayer != null && localPlayer.Controlled != null)
        {
            AIPerceptibleComponent perceptibleComponent = localPlayer.Controlled.GetComponent<AIPerceptibleComponent>();

            if (perceptibleComponent != null)
            {
                perceptibleComponent.IsPerceptible = !perceptibleComponent.IsPerceptible;
                Console.Log(perceptibleComponent.IsPerceptible ? "Cloak disabled" : "Cloak enabled", Color.yellow);
            }
        }
    }

    /// <summary>
    /// Accepts whatever bool.TryParse accepts ("true" or "false" in any case); other input does
    /// nothing. Runs locally on any peer, not only the server.
    /// </summary>
    [ConsoleCommand]
    public void SetCombatMusic(string argument)
    {
        bool enable = false;

        if (bool.TryParse(argument, out enable))
        {
            if (enable)
                AudioService.Instance.OnCombatStarted();
            else
                AudioService.Instance.OnCombatEnded();

            Console.Log(enable ? "Combat music enabled" : "Combat music disabled", Color.yellow);
        }
    }

    [ConsoleCommand]
    public void PlayNextSong()
    {
        AudioService.Instance.PlayNextSong();
    }

    [ConsoleCommand]
    public void DisplayCurrentSong()
    {
        Console.Log(AudioService.Instance.CurrentSong != null ? "Current song: " + AudioService.Instance.CurrentSong.name : "No song playing", Color.yellow);
    }

    /// <summary>
    /// Logs every field of the first component on the target whose type name contains the argument,
    /// case-insensitively; e.g. "damage" matches DamageComponent. Runs on any peer and changes
    /// nothing.
    /// </summary>
    [ConsoleCommand]
    public void DumpComponent(string argument)
    {
        if (string.IsNullOrEmpty(argument))
            return;

        GameObject gameObject = null;
        Player localPlayer = PlayerService.Instance.LocalPlayer;

        // Target selection shared by several commands below: the controller's current target if it
        // has one, otherwise the local player's controlled object.
        if (localPlayer != null && localPlayer.Controlled != null)
        {
            ControllerComponent controllerComponent = localPlayer.Controlled.GetComponent<ControllerComponent>();

            if (controllerComponent != null && controllerComponent.Target.GetObject() != null)
                gameObject = controllerComponent.Target.GetObject();
            else
                gameObject = localPlayer.Controlled.gameObject;
        
            if (gameObject != null)
            {
                GameComponent[] components = gameObject.GetComponents<GameComponent>();

                foreach (GameComponent component in components)
                {
                    if (component != null && component.GetType().Name.ToLower().Contains(argument.ToLower()))
                    {
                        Type type = component.GetType();
                        BindingFlags flags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                        // GetFields on the runtime type includes static and non-public fields
                        // declared on that type, plus public and protected inherited ones, but not
                        // private fields declared in base classes.
                        FieldInfo[] fields = type.GetFields(flags);

                        foreach (FieldInfo info in fields)
                        {
                            object value = info.GetValue(component);
                            // Each line reads "objectName.TypeName.fieldName: value", with "null"
                            // for null values.
                            string result = gameObject.name + "." + component.GetType().Name + "." + info.Name + ": " + (value != null ? value.ToString() : "null");
                            Console.Log(result);
                            LogService.LogMessage(ELogChannel.General, result);
                        }

                        // Only the first matching component is dumped.
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The amount is parsed with float.TryParse, which follows the current culture's number format.
    /// Unparseable input does nothing, and negative values pass through unchanged. Applies to the
    /// controller's target or, lacking one, the controlled object.
    /// </summary>
    [ConsoleCommand]
    public void Damage(string argument)
    {
        // Only the server can execute this command.
        if (!NetworkService.Instance.IsServer)
            return;

        float damageAmount = 0.0f;

        if (float.TryParse(argument, out damageAmount))
        {
            GameObject gameObject = null;
            Player localPlayer = PlayerService.Instance.LocalPlayer;

            if (localPlayer != null && localPlayer.Controlled != null)
            {
                ControllerComponent controllerComponent = localPlayer.Controlled.GetComponent<ControllerComponent>();

                if (controllerComponent != null && controllerComponent.Target.GetObject() != null)
                    gameObject = controllerComponent.Target.GetObject();
                else
                    gameObject = localPlayer.Controlled.gameObject;

                if (gameObject != null)
                {
                    DamageComponent damageComponent = gameObject.GetComponent<DamageComponent>();

                    if (damageComponent != null)
                    {
                        DamageComponent.DamageInfo info = new DamageComponent.DamageInfo();
                        info.Damage = damageAmount;
                        info.ImpactPoint = gameObject.transform.position;
                        // The impact is placed at the target's origin with a fixed +X normal and
                        // no instigator.
                        info.ImpactNormal = new Vector3(1.0f, 0.0f, 0.0f);
                        info.Instigator = null;
                        damageComponent.Damage(info);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same path as Damage, but with a fixed amount of 1000000 and no argument.
    /// </summary>
    [ConsoleCommand]
    public void Kill()
    {
        // Only the server can execute this command.
        if (!NetworkService.Instance.IsServer)
            return;

        GameObject gameObject = null;
        Player localPlayer = PlayerService.Instance.LocalPlayer;

        if (localPlayer != null && localPlayer.Controlled != null)
        {
            ControllerComponent controllerComponent = localPlayer.Controlled.GetComponent<ControllerComponent>();
            
            if (controllerComponent != null && controllerComponent.Target.GetObject() != null)
                gameObject = controllerComponent.Target.GetObject();
            else
                gameObject = localPlayer.Controlled.gameObject;

            if (gameObject != null)
            {
                DamageComponent damageComponent = gameObject.GetComponent<DamageComponent>();

                if (damageComponent != null)
                {
                    DamageComponent.DamageInfo info = new DamageComponent.DamageInfo();
                    info.Damage = 1000000.0f;
                    info.ImpactPoint = gameObject.transform.position;
                    info.ImpactNormal = new Vector3(1.0f, 0.0f, 0.0f);
                    info.Instigator = null;
                    damageComponent.Damage(info);
                }
            }
        }
    }

    /// <summary>
    /// Adds the first CameraShake whose name contains the argument to the main camera's
    /// CameraComponent, at the cursor's point on the y = 0 plane. Runs locally on any peer.
    /// </summary>
    [ConsoleCommand]
    public void CameraShakeAtCursor(string argument)
    {
        if (string.IsNullOrEmpty(argument))
            return;

        if (Camera.main)
        {
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            float hitDistance;

            if (plane.Raycast(mouseRay, out hitDistance))
            {
                Vector3 position = mouseRay.GetPoint(hitDistance);
                // Resources.FindObjectsOfTypeAll also returns loaded assets and inactive objects,
                // not just active scene objects.
                CameraShake[] shakes = Resources.FindObjectsOfTypeAll<CameraShake>();

                foreach (CameraShake shake in shakes)
                {
                    if (shake != null && shake.name.ToLower().Contains(argument.ToLower()))
                    {
                        CameraComponent cameraComp = Camera.main.GetComponent<CameraComponent>();

                        // If the main camera has no CameraComponent, every match is skipped and
                        // the loop runs to the end without effect.
                        if (cameraComp != null)
                        {
                            cameraComp.AddCameraShake(shake, position);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Argument is "nameSubstring quantity", e.g. "ammo 5"; fewer than two tokens does nothing.
    /// Server only.
    /// </summary>
    [ConsoleCommand]
    public void AddInventory(string argument)
    {
        // Only the server can execute this command.
        if (!NetworkService.Instance.IsServer)
            return;

        if (string.IsNullOrEmpty(argument))
            return;
        
        GameObject gameObject = null;
        Player localPlayer = PlayerService.Instance.LocalPlayer;

        if (localPlayer != null && localPlayer.Controlled != null)
        {
            ControllerComponent controllerComponent = localPlayer.Controlled.GetComponent<ControllerComponent>();

            if (controllerComponent != null && controllerComponent.Target.GetObject() != null)
                gameObject = controllerComponent.Target.GetObject();
            else
                gameObject = localPlayer.Controlled.gameObject;

            if (gameObject != null)
            {
                InventoryComponent inventoryComponent = gameObject.GetComponent<InventoryComponent>();

                if (inventoryComponent != null)
                {
                    string[] arguments = argument.Split(' ');

                    if (arguments.Length >= 2)
                    {
                        string nameArgument = arguments[0].ToLower();
                        InventoryItem[] items = PrefabRegistryService.Instance.GetPrefabs<InventoryItem>();

                        // There is no break, so every registry item whose name contains the
                        // substring gets its own instantiated copy added, each with the full
                        // quantity.
                        foreach (InventoryItem item in items)
                        {
                            if (item != null && item.name.ToLower().Contains(nameArgument))
                            {
                                int quantity = 0;
                                
                                // The quantity is re-parsed for each matching item; zero, negative
                                // or non-numeric values skip the add.
                                if (int.TryParse(arguments[1], out quantity) && quantity > 0)
                                {
                                    InventoryItem inventoryCopy = GameManager.Instance.InstantiateScriptableObject(item, true) as InventoryItem;
                                    
                                    if (inventoryCopy != null)
                                    {
                                        inventoryCopy.SetQuantity(quantity);
                                        // The amount passed is the copy's Quantity as read back
                                        // after SetQuantity, not the parsed number.
                                        inventoryComponent.AddInventoryItem(inventoryCopy, inventoryCopy.Quantity, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls on a client are ignored; the server applies the flag and replicates it through
    /// InternalDisableAI.
    /// </summary>
    [ConsoleCommand]
    public void DisableAI(string argument)
    {
        if (NetworkService.Instance.IsServer)
            InternalDisableAI(argument);
    }

    /// <summary>
    /// Entry point for both the server (via DisableAI) and clients (via
    /// ReadReliableMessageFromServerData). On the server it sets the static
    /// AIControllerComponent.AIDisabled flag and replicates the same raw argument; on a client only
    /// the message is logged. Unparseable input does nothing and is not replicated.
    /// </summary>
    private void InternalDisableAI(string argument)
    {
        bool disable = false;

        if (bool.TryParse(argument, out disable))
        {
            if (NetworkService.Instance.IsServer)
            {
                AIControllerComponent.AIDisabled = disable;
                ReplicateCommandToClients("InternalDisableAI", argument);
            }
            
            Console.Log(disable ? "AI disabled" : "AI enabled", Color.yellow);
        }
    }

    /// <summary>
    /// Sets the static shuttle flag on this peer only, with no server check or replication.
    /// </summary>
    [ConsoleCommand]
    public void DisableShuttles(string argument)
    {
        bool disable = false;

        if (bool.TryParse(argument, out disable))
        {
            SSManagerComponent.ShuttlesDisabled = disable;
            Console.Log(disable ? "Shuttles disabled" : "Shuttles enabled", Color.yellow);
        }
    }

    [ConsoleCommand]
    public void SetSimulatedLag(string argument)
    {
        if (NetworkService.Instance.IsServer)
            InternalSetSimulatedLag(argument);
    }

    /// <summary>
    /// Argument is in milliseconds, converted to seconds: "250" becomes 0.25. The server sets its
    /// NetServer latency, replicates, then also sets its own client's latency. A replicated call on
    /// a client sets only that client's latency. Non-integer input does nothing.
    /// </summary>
    private void InternalSetSimulatedLag(string argument)
    {
        int lag = 0;

        if (int.TryParse(argument, out lag))
        {
            if (NetworkService.Instance.IsServer)
            {
                NetworkService.Instance.Server.NetServer.Configuration.SimulatedMinimumLatency = lag / 1000f;
                ReplicateCommandToClients("InternalSetSimulatedLag", argument);
            }

            NetworkService.Instance.Client.NetClient.Configuration.SimulatedMinimumLatency = lag / 1000f;
        }
    }

    /// <summary>
    /// Acts only when the target has an SSPieceComponent attached to a space station, which then
    /// spawns a shuttle.
    /// </summary>
    [ConsoleCommand]
    public void SpawnShuttle()
    {
        // Only the server can execute this command.
        if (!NetworkService.Instance.IsServer)
            return;

        GameObject gameObject = null;
        Player localPlayer = PlayerService.Instance.LocalPlayer;

        if (localPlayer != null && localPlayer.Controlled != null)
        {
            ControllerComponent controllerComponent = localPlayer.Controlled.GetComponent<ControllerComponent>();

            if (controllerComponent != null && controllerComponent.Target.GetObject() != null)
                gameObject = controllerComponent.Target.GetObject();
            else
                gameObject = localPlayer.Controlled.gameObject;

            if (gameObject != null)
            {
                SSPieceComponent pieceComponent = gameObject.GetComponent<SSPieceComponent>();
                
                if (pieceComponent != null && pieceComponent.SpaceStation != null)
                    pieceComponent.SpaceStation.SpawnShuttleCheatCommand();
            }
        }
    }

    /// <summary>
    /// Credits go to the Player held by the target's PlayerControllerComponent, so targeting
    /// another player's ship credits that player. Negative amounts are passed through to
    /// ModifyCredits.
    /// </summary>
    [ConsoleCommand]
    public void AddCredits(string argument)
    {
        if (NetworkService.Instance.IsServer)
        {
            int amount = 0;

            if (int.TryParse(argument, out amount))
            {
                GameObject gameObject = null;
                Player localPlayer = PlayerService.Instance.LocalPlayer;

                if (localPlayer != null && localPlayer.Controlled != null)
                {
                    ControllerComponent controllerComponent = localPlayer.Controlled.GetComponent<ControllerComponent>();

                    if (controllerComponent != null && controllerComponent.Target.GetObject() != null)
                        gameObject = controllerComponent.Target.GetObject();
                    else
                        gameObject = localPlayer.Controlled.gameObject;

                    if (gameObject != null)
                    {
                        PlayerControllerComponent playerController = gameObject.GetComponent<PlayerControllerComponent>();

                        if (playerController != null && playerController.Player != null)
                            playerController.Player.ModifyCredits(amount);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Candidate prefabs must contain the argument in their name, case-insensitively, and carry
    /// both PlayerControllerComponent and ShipComponent.
    /// </summary>
    [ConsoleCommand]
    public void ChangeShip(string argument)
    {
        // Only the server can execute this command.
        if (!NetworkService.Instance.IsServer)
            return;

        if (string.IsNullOrEmpty(argument))
            return;

        GameObject gameObject = null;
        Player localPlayer = PlayerService.Instance.LocalPlayer;

        if (localPlayer != null && localPlayer.Controlled != null)
        {
            ControllerComponent controllerComponent = localPlayer.Controlled.GetComponent<ControllerComponent>();

            if (controllerComponent != null && controllerComponent.Target.GetObject() != null)
                gameObject = controllerComponent.Target.GetObject();
            else
                gameObject = localPlayer.Controlled.gameObject;

            PlayerControllerComponent playerController = gameObject.GetComponent<PlayerControllerComponent>();

            if (playerController != null)
            {
                GameObject[] shipPrefabs = PrefabRegistryService.Instance.GetPrefabs<GameObject>();

                foreach (GameObject shipPrefab in shipPrefabs)
                {
                    // There is no break, so each matching prefab is passed to ChangePlayerShip in
                    // registry order.
                    if (shipPrefab != null && shipPrefab.name.ToLower().Contains(argument.ToLower()) && shipPrefab.GetComponent<PlayerControllerComponent>() != null && shipPrefab.GetComponent<ShipComponent>() != null)
                    {
                        NetworkService.Instance.Server.ChangePlayerShip(playerController.Player, shipPrefab.GetComponent<ShipComponent>());
                    }
                }
            }
        }
    }

    #endregion
}
