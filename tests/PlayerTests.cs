/*
 * Tests the player jobs on the play sample: movement, ladder and platform, look, the proxy and
 * pause, and gun tethers. The constructor loads the play scene and settles it for five frames, so
 * every test starts with the player standing at the origin. Movement is checked through the
 * motor's velocity, grounding and transient position. Look input goes through GameTest.Look, where
 * each unit of mouse delta turns the view 0.8 degrees. The tether tests aim from z 1.1 with
 * TetherCrates, or wire tethers straight from the gun's prefab.
 */
using System.Linq;
using UnityEngine;
using UnityStub;
using Xunit;

/// <summary>Jobs 1 to 5: movement, ladder and platform, look, player state, tethers.</summary>
public class PlayerTests : GameTest
{
    PlayerMovementController Movement => PlayerController.Instance.Movement;

    public PlayerTests()
    {
        Game.LoadPlay();
        Step(5);
    }

    [Fact]
    public void Walks_sprints_stops_jumps_and_crouches()
    {
        var motor = Movement.Motor;
        InputHost.Press("<Keyboard>/s");
        Step(10);
        // Walking backwards settles at 4.5 and sprinting raises it to 6.5. Once the keys are
        // released, 20 frames bring the player to rest.
        Assert.Equal(-4.5f, motor.Velocity.z, 2);
        InputHost.Press("<Keyboard>/leftShift");
        Step(10);
        Assert.Equal(-6.5f, motor.Velocity.z, 2);
        InputHost.Release("<Keyboard>/s");
        InputHost.Release("<Keyboard>/leftShift");
        Step(20);
        Assert.Equal(0, motor.Velocity.magnitude, 3);

        // Two frames of jump leave the ground, and within 50 frames the player lands back at y 0.
        Hold("<Keyboard>/space", 2);
        Assert.False(motor.GroundingStatus.IsStableOnGround);
        Assert.True(motor.TransientPosition.y > 0.1f);
        Step(50);
        Assert.True(motor.GroundingStatus.IsStableOnGround);
        Assert.Equal(0, motor.TransientPosition.y, 2);

        // A tap toggles the crouch, which shortens the capsule to 1 and halves the walk speed to
        // 2.25.
        Hold("<Keyboard>/leftCtrl");
        Step(30);
        Assert.True(Movement.IsCrouched);
        Assert.Equal(1, motor.Capsule.height, 1);
        InputHost.Press("<Keyboard>/s");
        Step(10);
        Assert.Equal(-2.25f, motor.Velocity.z, 2);
    }

    [Fact]
    public void Crouch_toggles_on_press_or_follows_the_held_key()
    {
        // Crouch toggling is the default, so a second tap stands the player back up.
        Hold("<Keyboard>/leftCtrl");
        Step(30);
        Assert.True(Movement.IsCrouched);
        Hold("<Keyboard>/leftCtrl");
        Step(30);
        Assert.False(Movement.IsCrouched);

        // With toggling off, the crouch lasts only while the key is held.
        Movement.IsCrouchToggle = false;
        InputHost.Press("<Keyboard>/leftCtrl");
        Step(30);
        Assert.True(Movement.IsCrouched);
        InputHost.Release("<Keyboard>/leftCtrl");
        Step(30);
        Assert.False(Movement.IsCrouched);
    }

    [Fact]
    public void The_air_keeps_the_speed_that_friction_takes_on_the_ground()
    {
        // Jumping while walking keeps the 4.5 speed in the air after the key is released. On
        // landing, friction brings it to 0 within the 40 frames.
        InputHost.Press("<Keyboard>/s");
        InputHost.Press("<Keyboard>/space");
        Step(10);
        InputHost.Release("<Keyboard>/s");
        InputHost.Release("<Keyboard>/space");
        Step(5);
        Assert.False(Movement.Motor.GroundingStatus.IsStableOnGround);
        Assert.Equal(-4.5f, Movement.Motor.Velocity.z, 1);
        Step(40);
        Assert.Equal(0, Movement.Motor.Velocity.z, 2);
    }

    [Fact]
    public void Climbs_the_ladder_to_its_top_and_lands_on_a_platform_pushing_it()
    {
        // The player starts facing the ladder. Holding w grabs it and climbs until the player
        // leaves it, at most 150 frames, and lands on the top at y 4.
        Movement.Motor.SetPosition(new Vector3(-4, 0, 1.8f));
        InputHost.Press("<Keyboard>/w");
        Step(15);
        Assert.True(Movement.OnGrabbable);
        for (int i = 0; i < 150 && Movement.OnGrabbable; i++) Step();
        InputHost.Release("<Keyboard>/w");
        Step(5);
        Assert.False(Movement.OnGrabbable);
        Assert.True(Movement.Motor.GroundingStatus.IsStableOnGround);
        Assert.Equal(4, Movement.Motor.TransientPosition.y, 1);

        var platform = Find<RigidbodyPlatform>("Platform");
        // Dropped from y 2, the player comes to rest on top of the platform's box, which is pushed
        // downward.
        Movement.Motor.SetPosition(new Vector3(5, 2, -3));
        Step(20);
        Assert.Equal(platform.Body.GetComponent<BoxCollider>().bounds.max.y, Movement.Motor.TransientPosition.y, 1);
        Assert.True(platform.Body.linearVelocity.y < -0.1f);
    }

    [Fact]
    public void Looks_bobs_leans_and_steps_by_the_ground_tag()
    {
        var camera = Find<Transform>("Camera");
        // With 0.8 degrees per unit, a delta of (10, -5) turns the body 8 degrees in yaw and
        // pitches the camera down 4 degrees.
        Look(10, -5);
        Assert.Equal(8, PlayerController.Instance.transform.eulerAngles.y, 1);
        Assert.Equal(4, camera.localEulerAngles.x, 1);

        var source = PlayerController.Instance.GetComponent<AudioSource>();
        int steps = source.PlayCount;
        // Strafing right moves the camera off its rest point, rolls it the other way (an angle
        // between 180 and 360), lets the gun lag behind its target and plays footsteps, whose clip
        // is picked by the ground tag.
        InputHost.Press("<Keyboard>/d");
        Step(25);
        Assert.NotEqual(new Vector3(0, 1.75f, 0), camera.localPosition);
        Assert.InRange(camera.localEulerAngles.z, 180, 359.999f);
        Assert.NotEqual(Find<Transform>("GunTarget").localPosition, Find<Transform>("Gun").localPosition);
        Assert.True(source.PlayCount > steps);
        Assert.Equal("ConcreteStep", source.resource.name);
    }

    [Fact]
    public void The_proxy_switches_movement_camera_and_gun_and_overrides_the_position()
    {
        var player = PlayerController.Instance;
        var proxy = Find<PlayerProxy>("PlayerProxy");
        Assert.True(player.Movement.enabled && player.Camera.enabled && player.Gun.gameObject.activeSelf && player.Gun.CanGrab);
        // A delta of 25 upward pitches the camera 20 degrees, shown as 340. That pitch survives
        // switching the proxy off and on.
        Look(0, 25);
        proxy.PlayerActiveState = false;
        Step(2);
        proxy.PlayerActiveState = true;
        Step(2);
        Assert.Equal(340, player.Movement.Camera.localEulerAngles.x, 1);

        (proxy.PlayerActiveState, proxy.HasActiveGun) = (false, false);
        Step();
        Assert.False(player.Movement.enabled || player.Movement.Motor.enabled || player.Gun.gameObject.activeSelf);

        // With the override on, the camera moves to the override point and the proxy follows the
        // player's position.
        proxy.OverridePlayerPosition = true;
        proxy.CameraPositionOverride = new GameObject("Override").transform;
        proxy.CameraPositionOverride.position = new Vector3(3, 2, 3);
        Step();
        Assert.Equal(new Vector3(3, 2, 3), player.Movement.Camera.position);
        Assert.Equal(player.transform.position, proxy.transform.position);
    }

    [Fact]
    public void The_pause_menu_opens_and_closes_on_its_action_and_takes_the_player_control()
    {
        var menu = Find<PauseMenu>("PauseMenu").Menu;
        // Pausing clears the global player state, unlocks the cursor and takes away movement and
        // tethering. A second press restores them.
        Hold("<Keyboard>/escape");
        Step();
        Assert.True(menu.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.False(PlayerProxy.GlobalPlayerState || Movement.enabled || PlayerController.Instance.Gun.CanTether);

        Hold("<Keyboard>/escape");
        Step();
        Assert.False(menu.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(Movement.enabled);
    }

    /// <summary>Aims the gun at crate A, then B, from where the play sample stands.</summary>
    void TetherCrates()
    {
        // From z 1.1, the first look turns 28.8 degrees right and 16.8 down onto crate A. The
        // second turns 58.4 back left onto crate B.
        Movement.Motor.SetPosition(new Vector3(0, 0, 1.1f));
        Look(36, -21);
        Hold("<Mouse>/leftButton");
        Look(-73, 0);
        Hold("<Mouse>/leftButton");
    }

    [Fact]
    public void The_gun_tethers_two_crates_whose_velocities_then_meet_and_grabs_one()
    {
        var (a, b) = (Find<Tetherable>("CrateA"), Find<Tetherable>("CrateB"));
        var relay = b.GetComponent<RelayTetherable>();
        int connects = 0;
        relay.OnConnect.AddListener(() => connects++);
        TetherCrates();
        // The tether links A to B, and A's end sits at (0, 0.5, 0).
        var tether = Assert.Single(a.Tethers);
        Assert.Same(b, tether.Other(a));
        Assert.Equal(new Vector3(0, 0.5f, 0), tether.TetherAPos);
        // The relay connects on the next step, and the arc effect starts at A's first fixed point.
        Step();
        Assert.Equal(1, connects);
        Assert.Equal(1, relay.SourceConnections);
        var arc = tether.GetComponent<ArcEffectController>();
        Assert.Equal(a.FixedTetherPositions[0].position, arc.Effect.GetVector3("PositionA"));

        // After 10 frames B has taken on A's velocity along x.
        a.Body.linearVelocity = new Vector3(4, 0, 0);
        Step(10);
        Assert.Equal(a.Body.linearVelocity.x, b.Body.linearVelocity.x, 2);

        // Holding the right button pulls B to HoldDistance in front of the camera.
        InputHost.Press("<Mouse>/rightButton");
        Step(20);
        var hold = Movement.Camera.position + Movement.Camera.forward * PlayerController.Instance.Gun.HoldDistance;
        Assert.True((b.transform.position - hold).magnitude < 0.2f);
        InputHost.Release("<Mouse>/rightButton");
    }

    [Fact]
    public void A_tether_past_MaxTetherCount_evicts_the_oldest_and_the_relays_count_sources()
    {
        var (a, b) = (Find<Tetherable>("CrateA"), Find<Tetherable>("CrateB"));
        var prefab = PlayerController.Instance.Gun.TetherPrefab;
        var tethers = Enumerable.Range(0, 3).Select(_ => Object.Instantiate(prefab)).ToArray();
        var relay = b.GetComponent<RelayTetherable>();
        int removed = 0, disconnects = 0;
        relay.OnConnectionRemoved.AddListener(() => removed++);
        relay.OnDisconnect.AddListener(() => disconnects++);
        // Three tethers on one pair leave only the last two: the first is destroyed. Each relay
        // still counts a single source.
        foreach (var t in tethers) t.SetTether(a, b, Vector3.zero, Vector3.zero);
        Step();
        Assert.Equal(tethers.Skip(1), a.Tethers);
        Assert.Equal(tethers.Skip(1), b.Tethers);
        Assert.True(tethers[0] == null);
        Assert.Equal(1, relay.SourceConnections);
        Assert.Equal(1, a.GetComponent<RelayTetherable>().SourceConnections);

        // Removing both tethers drops B's sources to 0 and raises one removal and one disconnect,
        // while A still counts one source.
        tethers[1].Disconnect();
        tethers[2].Disconnect();
        Step();
        Assert.Equal(0, relay.SourceConnections);
        Assert.Equal((1, 1), (removed, disconnects));
        Assert.Equal(1, a.GetComponent<RelayTetherable>().SourceConnections);
    }
}
