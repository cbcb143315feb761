/*
 * Runs the game's scripts without the real engine. BuildScene uses Engine to create the prefabs,
 * the spawner, the HUD, the pause menu, the player with its camera and gun, and the tutorial wall
 * and trigger. It then runs one frame so that every Awake and Start has been called. Main reads
 * standard input line by line, and Step turns each line into held buttons, input callbacks,
 * contacts, a map reset or a frame count. Step then advances that many 0.02 s frames, and State
 * formats the player, HUD, rope and object counts into one line. The spawner and gun fields are
 * set by BuildScene, and Step and State both read them, so BuildScene must run first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine's part for the game's scripts. It builds the scene in code, then runs
/// frames of 0.02 s, one line of standard input a frame, and prints the state after each line.
/// </summary>
public static class Program
{
    /// <summary>
    /// Layers used as masks: 1 &lt;&lt; 8 is 256 for the player and 1 &lt;&lt; 9 is 512 for the
    /// blocks. The enemy looks for the player through the first, and the gun grapples through the
    /// second.
    /// </summary>
    const int PlayerLayer = 8, BlockLayer = 9;
    /// <summary>
    /// Kept for Step, which resets the map through it, and for State, which reads the gun's joint
    /// and rope.
    /// </summary>
    static RandomObjectSpawner spawner;
    static GrapplingGun gun;

    public static void Main()
    {
        // Makes float.Parse of words such as "move:0.5,1" and every formatted number in State use
        // '.' whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        BuildScene();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Console.WriteLine(Step(line));
        }
    }

    /// <summary>The scene the engine would load: objects, components and their inspector values.</summary>
    public static void BuildScene()
    {
        // Destroys any earlier scene and sets time back to 0, so BuildScene can be called again
        // for a fresh run.
        Engine.Reset();

        // Prefabs, kept out of the running scene and copied by the spawner and the enemy.
        GameObject bullet = Prefab("Bullet", "Bullet", 0, 0.3f, true);
        Add<Rigidbody>(bullet).useGravity = false;
        Add<BulletBehavior>(bullet, ("bulletSpeed", 20f), ("bulletLifetime", 1.5f), ("bulletImpactForce", 2f), ("reflectedForce", 10f));
        GameObject enemy = Prefab("Enemy", "Enemy", 0, 1, true);
        Add<EnemyBehavior>(enemy, ("bulletPrefab", bullet), ("playerLayerMask", (LayerMask)(1 << PlayerLayer)),
            ("playerDetectionRadius", 40f), ("fireCooldown", 2f), ("bulletAngle", 10f), ("enemyScore", 100f));
        // Solid (not a trigger), size 4 and on the block layer, so the gun can grapple it like the
        // other blocks.
        GameObject disappearing = Prefab("DisappearingBlock", "Untagged", BlockLayer, 4, false);
        Add<DisappearingBlockBehavior>(disappearing, ("disappearTime", 1f));
        GameObject collectible = Prefab("Collectible", "Collectible", 0, 1, true);
        Add<CollectibleBehavior>(collectible);
        // Speed and gravity blocks are triggers the player passes through; the ground, jump and
        // bounce blocks are solid. Each tag is also the prefab's name.
        var blocks = new[] { "Ground", "JumpBlock", "BounceBlock", "SpeedBlock", "GravityBlock" }
            .Select(tag => Prefab(tag, tag, BlockLayer, 4, tag == "SpeedBlock" || tag == "GravityBlock"));

        // The spawner first, so that its Start runs before PlayerController's. Its box lies around
        // the start location.
        spawner = Add<RandomObjectSpawner>(new GameObject("Spawner"), ("myObjects", blocks.Append(disappearing).Append(enemy).ToArray()),
            ("collectiblePrefab", collectible), ("collectibleCount", 3f), ("maxGameObjectCount", 21f), ("minSpacing", 2f),
            ("collectibleVerticalPlacement", 2f), ("objectXMinSpace", -20f), ("objectXMaxSpace", 20f),
            ("objectYMinSpace", 20f), ("objectYMaxSpace", 30f), ("objectZMinSpace", -20f), ("objectZMaxSpace", 20f));

        // The HUD and menus.
        var hud = new GameObject("HUD");
        // Both texts sit on the HUD object; they are reached through these fields, not through
        // GetComponent, so sharing one object is harmless.
        Add<DisplayScoreScript>(hud, ("scoreText", Add<TextMeshProUGUI>(hud)), ("timerText", Add<TextMeshProUGUI>(hud)));
        var pausePanel = new GameObject("PausePanel");
        // Hidden until PauseMenu activates it on Escape.
        pausePanel.SetActive(false);
        var pauseMenu = Add<PauseMenu>(new GameObject("Menus"), ("pauseMenuUI", pausePanel));

        // The player, at PlayerController's tutorial location, facing +Z.
        var player = Collide(new GameObject("Player") { tag = "Player", layer = PlayerLayer }, 1, false);
        player.transform.position = new Vector3(500, 0, 0);
        // Child sets the world position before parenting, and the parent setter keeps it, so the
        // holder's local offset is (0, 0.5, 0).
        var cameraHolder = Child("CameraHolder", player, new Vector3(0, 0.5f, 0));
        var camera = Child("Camera", cameraHolder, Vector3.zero);
        // Starts at 80, the same value as playerFOV.
        Add<Camera>(camera).fieldOfView = 80;
        var controller = Add<PlayerController>(player, ("playerRigidBody", Add<Rigidbody>(player)), ("cameraHolder", cameraHolder),
            ("collectibleText", Add<TextMeshProUGUI>(hud)), ("playerHitpointsText", Add<TextMeshProUGUI>(hud)),
            ("jumpCounterImage", Add<RawImage>(hud)), ("speedBoostImage", Add<RawImage>(hud)),
            ("gravityOffImage", Add<RawImage>(hud)), ("grappleImage", Add<RawImage>(hud)), ("pauseMenu", pauseMenu),
            ("playerNormalSpeed", 10f), ("mouseSens", 1f), ("playerJumpSpeed", 8f), ("playerMovementMultiplier", 5f),
            ("playerGroundedDragForce", 4f), ("playerAirDragForce", 0.5f), ("bounceForce", 15f), ("normalGravityForce", 10f),
            ("playerAirMoveForce", 0.5f), ("playerSpeedBoostForce", 10f), ("playerFOV", 80f), ("playerJumpCounter", 2f));
        // A trigger box of 0.5, one unit below the player's centre; the HUD images and texts above
        // all live on the HUD object.
        Add<GroundCheck>(Collide(Child("GroundCheck", player, new Vector3(0, -1, 0)), 0.5f, true), ("playerController", controller));
        Collide(Child("Sword", player, new Vector3(0.5f, 0, 0.5f)), 0.5f, true).tag = "PlayerSword";
        // Parented to the camera, so the gun follows the look pitch as well as the yaw.
        var gunObject = Child("Gun", camera, new Vector3(0.3f, -0.2f, 0.5f));
        gun = Add<GrapplingGun>(gunObject, ("playerController", controller), ("speedParticles", Add<ParticleSystem>(gunObject)),
            ("whatIsGrappleable", (LayerMask)(1 << BlockLayer)), ("gunTip", gunObject.transform), ("player", player.transform),
            ("maxDistance", 30f), ("swingInterpolationSpeed", 8f), ("sphereIndicatorPrefab", new GameObject("Indicator")), ("sphereCastRadius", 0.5f));
        Add<LineRenderer>(gunObject);
        Add<MeshRenderer>(gunObject);

        // The tutorial: a wall ahead within the gun's reach, and the trigger that leaves it.
        var wall = Collide(new GameObject("TutorialWall") { tag = "Ground", layer = BlockLayer }, 10, false);
        wall.transform.position = new Vector3(500, 0, 10);
        // A trigger of size 2, five units to the player's side along x.
        Collide(new GameObject("Start") { tag = "Start" }, 2, true).transform.position = new Vector3(505, 0, 0);

        // The scene's first frame: Awake and Start, the map spawned.
        Engine.Frame(0.02f, new string[0]);
    }

    /// <summary>Runs one line of input (see README) and returns the state after it.</summary>
    public static string Step(string line)
    {
        // Button words are stored whole, so "Jump" is held but "Jump:1" is not.
        var held = new List<string>();
        // One frame unless a frames word says otherwise; with several frames words, the last one
        // wins.
        int frames = 1;
        // Each word is split on ':' and ',', so "move:0,1" gives ["move", "0", "1"].
        foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = word.Split(':', ',');
            switch (parts[0])
            {
                case "Jump": case "Fire2": case "R": case "Escape":
                    held.Add(word);
                    break;
                case "move":
                    // The Vector2 is boxed into the context and read back by OnMove through
                    // ReadValue<Vector2>.
                    PlayerController.Instance.OnMove(new InputAction.CallbackContext(new Vector2(float.Parse(parts[1]), float.Parse(parts[2]))));
                    break;
                case "look":
                    PlayerController.Instance.OnLook(new InputAction.CallbackContext(new Vector2(float.Parse(parts[1]), float.Parse(parts[2]))));
                    break;
                case "touch" or "leave" when Find(parts[1]) is GameObject a && Find(parts[2]) is GameObject b:
                    (parts[0] == "touch" ? (Action<GameObject, GameObject>)Engine.Touch : Engine.Leave)(a, b);
                    break;
                case "ResetMap":
                    spawner.ResetMap();
                    break;
                case "frames":
                    // frames:0, or a negative count, runs no frame, and State reports the state as
                    // it stands.
                    frames = int.Parse(parts[1]);
                    break;
                // Also reached by a touch or leave word when either name matches no active object,
                // because the guard on that case then fails.
                default:
                    Console.Error.WriteLine("unknown word: " + word);
                    break;
            }
        }
        // Every frame of the line gets the same held list, so a button counts as pressed only on
        // the first frame. For example, "Jump frames:3" presses Jump once and then holds it for
        // two more frames; the next line without Jump releases it.
        for (int i = 0; i < frames; i++)
        {
            Engine.Frame(0.02f, held);
        }
        return State();
    }

    /// <summary>The nearest active object to the player with this name or tag.</summary>
    public static GameObject Find(string nameOrTag) => Engine.Objects.Where(o => o.name == nameOrTag || o.CompareTag(nameOrTag))
        .OrderBy(o => Vector3.Distance(o.transform.position, PlayerController.Instance.transform.position)).FirstOrDefault();

    /// <summary>
    /// One line of key=value pairs, read after the line's frames have run.
    /// </summary>
    static string State()
    {
        PlayerController player = PlayerController.Instance;
        Transform cameraHolder = player.cameraHolder.transform;
        var rope = gun.GetComponent<LineRenderer>();
        // Only the names of enabled images are reported, joined by commas, so the result is empty
        // when none is shown.
        var images = new[] { ("jump", player.jumpCounterImage), ("speed", player.speedBoostImage), ("gravityOff", player.gravityOffImage), ("grapple", player.grappleImage) };
        // Pitch is shifted into -180..180: an eulerAngles x of 350 gives (350 + 180) % 360 - 180 =
        // -10.
        return $"time={Time.time:0.00} position={Show(player.transform.position)} velocity={Show(player.playerRigidBody.velocity)} " +
            $"yaw={player.transform.eulerAngles.y:0.#} pitch={(cameraHolder.eulerAngles.x + 180) % 360 - 180:0.#} grounded={player.isGrounded} " +
            $"jumps={player.playerJumpCounter} collectibles=\"{player.collectibleText.text}\" score={DisplayScoreScript.Instance.scoreText.text} " +
            $"timer={DisplayScoreScript.Instance.timerText.text} fov={player.cameraHolder.GetComponentInChildren<Camera>().fieldOfView:0.#} " +
            $"images={string.Join(",", images.Where(i => i.Item2.enabled).Select(i => i.Item1))} joint={gun.IsGrappling()} " +
            $"rope={(rope.positionCount == 2 ? Show(rope.GetPosition(0)) + ">" + Show(rope.GetPosition(1)) : "none")} paused={player.pauseMenu.isPaused} " +
            $"Collectible={Count("Collectible")} Enemy={Count("Enemy")} Bullet={Count("Bullet")}";
    }

    /// <summary>
    /// Counts only active objects in the scene. Prefabs were taken out of the scene, so they are
    /// never counted.
    /// </summary>
    static int Count(string tag) => Engine.Objects.Count(o => o.CompareTag(tag));

    /// <summary>
    /// At most two decimals, so 1.005 can print as 1 or 1.01 and 2.5 prints as 2.5.
    /// </summary>
    static string Show(Vector3 v) => $"{v.x:0.##},{v.y:0.##},{v.z:0.##}";

    static GameObject Prefab(string name, string tag, int layer, float size, bool isTrigger)
    {
        // Behaviours added before Engine.Prefab are dropped from pending, and those added after
        // never enter it, because the object is no longer in the scene. Either way, only the
        // copies ever get Awake and Start.
        var prefab = Collide(new GameObject(name) { tag = tag, layer = layer }, size, isTrigger);
        Engine.Prefab(prefab);
        return prefab;
    }

    static GameObject Collide(GameObject gameObject, float size, bool isTrigger)
    {
        var collider = Add<Collider>(gameObject);
        // A cube: the same size on all three axes.
        collider.size = new Vector3(size, size, size);
        collider.isTrigger = isTrigger;
        return gameObject;
    }

    static GameObject Child(string name, GameObject parent, Vector3 offset)
    {
        var child = new GameObject(name);
        // The world position is set before parenting, and the parent setter keeps it, so the local
        // offset comes out as given.
        child.transform.position = parent.transform.position + offset;
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>Adds a component with its inspector values, private serialized fields included.</summary>
    static T Add<T>(GameObject gameObject, params (string field, object value)[] values) where T : Component, new()
    {
        // Values are set right after AddComponent and before Awake, which Engine defers to the
        // next StartPending, so Awake and Start already see them.
        var component = gameObject.AddComponent<T>();
        foreach (var (field, value) in values)
        {
            // GetField finds fields declared on T and public inherited ones. An unknown name gives
            // null and the call throws, and a value of the wrong type, such as a float for an int
            // field, makes SetValue throw.
            typeof(T).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(component, value);
        }
        return component;
    }
}
