/*
 * Drives a freshly built game scene through scripted step strings and checks player physics, HUD
 * texts, spawning, enemies, bullets, grappling, special blocks and pausing. The constructor
 * rebuilds the scene, and xUnit makes a new class instance for each Fact, so no state leaks
 * between tests. Run passes each string to Program.Step as one step; a string may join several
 * tokens, such as "look:0,0 move:0,1 frames:10". Engine.Touch fires one contact at once, outside a
 * step, so a test can check the state before any frame runs. The helpers read HUD text, private
 * floats through reflection, and the camera's field of view.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>One test a job of ../shared/JOBS.md, then the branches they rest on; each builds the start's scene.</summary>
public class JobTests
{
    static PlayerController Player => PlayerController.Instance;

    public JobTests() => Program.BuildScene();

    /// <summary>
    /// Steps run in array order, each one finishing before the next starts, so a test can build a
    /// sequence such as two Jumps split by an empty step.
    /// </summary>
    static void Run(params string[] lines) => lines.ToList().ForEach(line => Program.Step(line));
    static int Count(string tag) => Engine.Objects.Count(o => o.CompareTag(tag));
    /// <summary>
    /// Passing true reads the score text and false reads the timer text; both come from the single
    /// DisplayScoreScript instance.
    /// </summary>
    static string Text(bool score) => score ? DisplayScoreScript.Instance.scoreText.text : DisplayScoreScript.Instance.timerText.text;
    /// <summary>
    /// Reads a non-public instance field of the player by name and unboxes it as float, so it
    /// throws if the name is misspelled or the field is not a float.
    /// </summary>
    static float Private(string field) => (float)typeof(PlayerController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Player);
    static float Fov => Player.cameraHolder.GetComponentInChildren<Camera>().fieldOfView;
    /// <summary>
    /// Compares by Euclidean distance with a 0.01 tolerance and prints the actual vector's
    /// components when the check fails.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{actual.x},{actual.y},{actual.z}");

    [Fact]
    public void MapAndHudAtStart()
    {
        Run("frames:5");
        Assert.Equal(3, Count("Collectible"));
        Assert.Equal(3, Count("Enemy"));
        Assert.Equal("3", Player.collectibleText.text);
        Assert.Equal("0", Text(true));
        Assert.Equal("0.12", Text(false));
        // Lowering minSpacing to 6 lets the reset place its objects more densely, which the
        // pairwise check below then verifies.
        var spawner = Program.Find("Spawner").GetComponent<RandomObjectSpawner>();
        spawner.minSpacing = 6;
        Run("ResetMap");
        // Spawned objects are told apart from the fixed tutorial ones by a height of 20 or more
        // and by either layer 9 or the Enemy tag.
        var spawned = Engine.Objects.Where(o => (o.layer == 9 || o.CompareTag("Enemy")) && o.transform.position.y >= 20).ToList();
        Assert.Equal(21, spawned.Count);
        // Checks every ordered pair, 21 × 20 = 420 comparisons, so any two spawned objects closer
        // than the spacing fail the test.
        Assert.All(spawned, a => Assert.All(spawned.Where(b => b != a), b => Assert.True(Vector3.Distance(a.transform.position, b.transform.position) >= 6)));
        spawner.minSpacing = 100;
        // Even with a spacing of 100 units, the reset still has to yield three collectibles.
        Run("ResetMap");
        Assert.Equal(3, Count("Collectible"));
    }

    [Fact]
    public void WalkFollowsFacingWithDragByGround()
    {
        // Turning 90 degrees and then walking forward should move the player along +x, not +z;
        // drag stays 0.5 while the player is airborne.
        Run("look:90,0", "look:0,0 move:0,1 frames:10");
        Assert.Equal(0.5f, Player.playerRigidBody.drag);
        Run("touch:GroundCheck,Ground frames:10");
        Assert.True(Player.playerRigidBody.velocity.x > 5);
        Assert.Equal(0, Player.playerRigidBody.velocity.z, 0.01);
        Assert.Equal(4, Player.playerRigidBody.drag);
    }

    [Fact]
    public void LookTurnsAndClampsPitchButNotWhilePaused()
    {
        // Three frames of 30 give a yaw of 90; three frames of -50 would overshoot, so the pitch
        // reading of exactly 90 shows the clamp.
        Run("look:30,-50 frames:3");
        Assert.Equal(90, Player.transform.eulerAngles.y, 0.1);
        Assert.Equal(90, Player.cameraHolder.transform.eulerAngles.x, 0.1);
        // While paused, another 30 per frame for three frames must leave the yaw at 90.
        Run("look:0,0 Escape", "look:30,0 frames:3");
        Assert.Equal(90, Player.transform.eulerAngles.y, 0.1);
    }

    [Fact]
    public void JumpTwiceThenGroundRefills()
    {
        // The empty step between jumps makes them land in separate steps, so both charges are
        // spent.
        Run("Jump", "", "Jump");
        Assert.Equal(0, Player.playerJumpCounter);
        Assert.False(Player.jumpCounterImage.enabled);
        // A third jump with no charges left must not add a full jump's upward speed.
        Run("", "Jump");
        Assert.True(Player.playerRigidBody.velocity.y < 7);
        Run("touch:GroundCheck,Ground");
        Assert.Equal(2, Player.playerJumpCounter);
        Assert.True(Player.jumpCounterImage.enabled);
        Run("leave:GroundCheck,Ground");
        Assert.False(Player.isGrounded);
    }

    [Fact]
    public void RespawnAtTutorialThenAtCheckpoint()
    {
        // Respawning before the Start trigger has been touched returns the player to the tutorial
        // spot and restores both jump charges.
        Run("Jump frames:10", "R");
        Near(new Vector3(500, 0, 0), Player.transform.position);
        Assert.Equal(2, Player.playerJumpCounter);
        Run("touch:Player,Start", "touch:Player,Collectible");
        Vector3 checkpoint = Player.newCheckpointLocation;
        Run("frames:10", "R");
        Near(checkpoint, Player.transform.position);
        Near(Vector3.zero, Player.playerRigidBody.velocity);
    }

    [Fact]
    public void StartTriggerLeavesTutorial()
    {
        Run("frames:10");
        // Touched directly, so the teleport to (0,25,0) and the new checkpoint are checked before
        // any frame runs.
        Engine.Touch(Player.gameObject, Program.Find("Start"));
        Near(new Vector3(0, 25, 0), Player.transform.position);
        Near(new Vector3(0, 25, 0), Player.newCheckpointLocation);
        // One step after the trigger the timer shows 0.02, not a value that still holds the ten
        // earlier frames.
        Run("");
        Assert.Equal("0.02", Text(false));
    }

    [Fact]
    public void CollectCountsDownToWin()
    {
        GameObject collectible = Program.Find("Collectible");
        // Grounding first lets the test show that collecting clears isGrounded, because the
        // collectible is destroyed while under the player.
        Run("touch:GroundCheck,Ground", "touch:Player,Collectible");
        Assert.Equal("2", Player.collectibleText.text);
        Near(collectible.transform.position, Player.newCheckpointLocation);
        // Unity's overloaded equality makes a destroyed object compare equal to null even though
        // the reference is kept.
        Assert.True(collectible == null);
        Assert.False(Player.isGrounded);
        Run("touch:Player,Collectible", "touch:Player,Collectible");
        Assert.Equal("YOU WIN!", Player.collectibleText.text);
    }

    [Fact]
    public void EnemyFiresInRangeAndDiesToTouch()
    {
        // Enemies stay silent while the player is still in the tutorial area.
        Run("frames:10");
        Assert.Equal(0, Count("Bullet"));
        Run("touch:Player,Start");
        GameObject enemy = Program.Find("Enemy");
        // Stepping one unit along the enemy's forward brings it closer to the player, which proves
        // the enemy turned toward the player.
        Assert.True(Vector3.Distance(enemy.transform.position + enemy.transform.forward, Player.transform.position) < Vector3.Distance(enemy.transform.position, Player.transform.position));
        Assert.Equal(6, Count("Bullet"));
        // Fifty more frames must not add a seventh bullet.
        Run("frames:50");
        Assert.Equal(6, Count("Bullet"));
        enemy = Program.Find("Enemy");
        Run("touch:Player,Enemy");
        Assert.True(enemy == null);
        Assert.Equal("100", Text(true));
        Assert.Equal("2", Player.collectibleText.text);
        Near(enemy.transform.position, Player.newCheckpointLocation);
    }

    [Fact]
    public void BulletsKnockBackReflectKillAndExpire()
    {
        Run("touch:Player,Start");
        var bullets = Engine.Objects.Where(o => o.CompareTag("Bullet")).ToList();
        // Knockback is expected to be twice the bullet-to-player vector; for example, a bullet 3
        // units behind on x gives a velocity of (6,0,0).
        Vector3 away = Player.transform.position - bullets[0].transform.position;
        Engine.Touch(bullets[0], Player.gameObject);
        Near(away * 2, Player.playerRigidBody.velocity);
        // A sword hit flips the bullet to reflected, so hitting the enemy that fired it then kills
        // that enemy.
        Engine.Touch(bullets[1], Program.Find("PlayerSword"));
        var reflected = bullets[1].GetComponent<BulletBehavior>();
        Assert.True(reflected.isReflected);
        Engine.Touch(bullets[1], reflected.enemyBehavior.gameObject);
        Run("");
        Assert.True(bullets[0] == null && bullets[1] == null && reflected.enemyBehavior == null);
        Assert.Equal("200", Text(true));
        // After 80 more frames every bullet has expired.
        Run("frames:80");
        Assert.Equal(0, Count("Bullet"));
    }

    [Fact]
    public void GrappleTiesAndReleases()
    {
        // Both jumps are spent before Fire2, so the later counter of 1 shows the grapple gave a
        // charge back.
        Run("Jump", "", "Jump", "Fire2");
        var joint = Player.GetComponent<SpringJoint>();
        float distance = Vector3.Distance(Player.transform.position, joint.connectedAnchor);
        // The rope limits follow the distance at the moment of tying; for a 20-unit pull, the
        // maximum is 16 and the minimum is 5.
        Assert.Equal(distance * 0.8f, joint.maxDistance, 0.1);
        Assert.Equal(distance * 0.25f, joint.minDistance, 0.1);
        Near(Program.Find("Indicator").transform.position, joint.connectedAnchor);
        var rope = Program.Find("Gun").GetComponent<LineRenderer>();
        Near(Program.Find("Gun").transform.position, rope.GetPosition(0));
        // While tied, the field of view widens to 85, and the grapple icon and gun particles turn
        // on.
        Run("Fire2 frames:15");
        Assert.Equal(85, Fov, 0.01);
        Assert.True(Player.grappleImage.enabled && Program.Find("Gun").GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(1, Player.playerJumpCounter);
        // After 15 more frames the joint is gone, the field of view returns to 80 and the rope has
        // no points left.
        Run("frames:15");
        Assert.Null(Player.GetComponent<SpringJoint>());
        Assert.Equal(80, Fov, 0.01);
        Assert.False(Player.grappleImage.enabled || Program.Find("Gun").GetComponent<MeshRenderer>().enabled);
        Assert.Equal(0, rope.positionCount);
    }

    [Fact]
    public void SpecialBlocks()
    {
        Run("touch:Player,JumpBlock");
        Assert.True(Player.playerRigidBody.velocity.y > 14);
        Run("leave:Player,JumpBlock");
        Assert.Equal(1, Player.playerJumpCounter);
        Run("touch:Player,BounceBlock");
        Assert.True(Player.playerRigidBody.velocity.z < -10);
        // Touching the speed block twice still gives 20, twice the resting 10, so boosts do not
        // stack.
        Run("touch:Player,SpeedBlock", "touch:Player,SpeedBlock");
        Assert.Equal(20, Private("playerCurrentSpeed"));
        Run("leave:Player,SpeedBlock frames:13");
        Assert.Equal(95, Fov, 0.01);
        Run("frames:75");
        Assert.Equal(10, Private("playerCurrentSpeed"));
        Assert.False(Player.speedBoostImage.enabled);
        // Gravity drops to zero on contact and climbs back after the player leaves: about 5 after
        // 16 frames and the full 10 after 20 more.
        Run("touch:Player,GravityBlock");
        Assert.Equal(0, Private("currentGravityForce"));
        Assert.True(Player.gravityOffImage.enabled);
        Run("leave:Player,GravityBlock frames:16");
        Assert.Equal(5, Private("currentGravityForce"), 0.5);
        Run("frames:20");
        Assert.Equal(10, Private("currentGravityForce"));
        Assert.True(Player.playerRigidBody.useGravity && !Player.gravityOffImage.enabled);
    }

    [Fact]
    public void DisappearingBlockGoesAfterItsTime()
    {
        GameObject block = Program.Find("DisappearingBlock");
        // The block survives 49 frames of contact but is gone after two more, and its loss
        // ungrounds the player.
        Run("touch:GroundCheck,Ground", "touch:Player,DisappearingBlock frames:49");
        Assert.True(block);
        Run("frames:2");
        Assert.True(block == null);
        Assert.False(Player.isGrounded);
    }

    [Fact]
    public void ResetMapMakesANewMap()
    {
        GameObject collectible = Program.Find("Collectible");
        // A reset after progress must replace the collectibles, reset the score and counter,
        // restart the timer and put the player back at height 25.
        Run("touch:Player,Start", "touch:Player,Enemy frames:10", "ResetMap");
        Assert.True(collectible == null);
        Assert.Equal(3, Count("Collectible"));
        Assert.Equal("3", Player.collectibleText.text);
        Assert.Equal("0", Text(true));
        Assert.Equal("0.02", Text(false));
        Assert.Equal(25, Player.transform.position.y, 0.1);
    }

    [Fact]
    public void PauseStopsTimeAndEscapeAgainResumes()
    {
        // While paused, time stays at 0.04 through ten frames and the jump is ignored.
        Run("Escape", "Jump frames:10");
        Assert.True(Player.pauseMenu.isPaused && Program.Find("PausePanel"));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal(0.04f, Time.time);
        Assert.Equal(2, Player.playerJumpCounter);
        Run("Escape", "");
        Assert.False(Player.pauseMenu.isPaused || Program.Find("PausePanel"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // One step after resuming, time moves from 0.04 to 0.06, so each step adds 0.02.
        Assert.Equal(0.06f, Time.time, 0.001);
    }

    [Fact]
    public void DoTiltEasesOverItsDuration()
    {
        Run("");
        Player.DoTilt(10);
        // Six frames put the tilt between 3 and 7 degrees; after thirteen it has settled at 10.
        Run("frames:6");
        Assert.InRange(Player.cameraHolder.transform.eulerAngles.z, 3, 7);
        Run("frames:7");
        Assert.Equal(10, Player.cameraHolder.transform.eulerAngles.z, 0.01);
    }

    [Fact]
    public void ContactsInOneFrameCountOnce()
    {
        // Two contacts with the same collectible in one step count as one, so the counter reads 2,
        // not 1.
        Run("touch:Player,Collectible touch:Player,Collectible");
        Assert.Equal("2", Player.collectibleText.text);
        Run("touch:Player,Start", "touch:Player,Enemy touch:Player,Enemy");
        Assert.Equal("1", Player.collectibleText.text);
        Assert.Equal("100", Text(true));
    }

    [Fact]
    public void OutgoingBulletsPassEnemiesAndSpareThePlayerOnceTheirEnemyDies()
    {
        Run("touch:Player,Start");
        GameObject bullet = Program.Find("Bullet"), enemy = bullet.GetComponent<BulletBehavior>().enemyBehavior.gameObject;
        // An outgoing bullet passes through the enemy that fired it; both still exist after the
        // next step.
        Engine.Touch(bullet, enemy);
        Run("");
        Assert.True(bullet && enemy);
        Engine.Touch(Player.gameObject, enemy);
        Vector3 velocity = Player.playerRigidBody.velocity;
        // Once its enemy is dead, the bullet no longer knocks the player back, so the velocity
        // stays unchanged.
        Engine.Touch(bullet, Player.gameObject);
        Near(velocity, Player.playerRigidBody.velocity);
    }

    [Fact]
    public void GroundCheckIgnoresPlayerEnemiesAndBullets()
    {
        Run("touch:Player,Start", "touch:GroundCheck,Player touch:GroundCheck,Enemy touch:GroundCheck,Bullet");
        Assert.False(Player.isGrounded);
        // Leaving the jump block while still on the ground keeps the player grounded.
        Run("touch:GroundCheck,Ground touch:GroundCheck,JumpBlock", "leave:GroundCheck,Enemy leave:GroundCheck,Bullet leave:GroundCheck,JumpBlock");
        Assert.True(Player.isGrounded);
    }

    [Fact]
    public void Fire2WithNothingInReachTiesNothing()
    {
        // Facing away after a half turn leaves nothing in reach, so Fire2 shows no indicator and
        // ties no joint.
        Run("look:180,0", "look:0,0 Fire2");
        Assert.Null(Program.Find("Indicator"));
        Assert.Null(Player.GetComponent<SpringJoint>());
        Assert.False(Player.isGrappling);
    }
}
