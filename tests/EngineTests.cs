/*
 * Exercises the small runtime behaviours and utility calls against the stub engine by stepping
 * frames and checking what each component produced. Components are built inactive, wired, then
 * activated, so listeners and fields are in place before they first run. Later sections check
 * geometry helpers with worked numbers, collider and joint helpers on default-sized shapes, and
 * how input bindings resolve against the shared provider's Move and Jump actions.
 */
using System.Collections;
using System.Linq;
using KinematicCharacterController;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityStub;
using Xunit;

/// <summary>Jobs 13 and 15: the small behaviours and the utility calls.</summary>
public class EngineTests : GameTest
{
    /// <summary>Adds a component to an inactive object, so it can be wired before it wakes.</summary>
    static T Add<T>(System.Action<T> wire) where T : Component
    {
        // The object starts inactive so that adding the component does not run it before wire has
        // set its fields.
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        wire(component);
        go.SetActive(true);
        return component;
    }

    static IEnumerator Count(int[] counter)
    {
        while (true)
        {
            // Increments once per resumption and yields null to wait for the next frame, so the
            // count tracks how many times the runner advanced it.
            counter[0]++;
            yield return null;
        }
    }

    [Fact]
    public void Timers_and_coroutines_run_with_the_frames()
    {
        int ticks = 0;
        // With Time 0.1, five steps are not enough and the sixth completes it; Loop restarts the
        // timer, so five more steps give the second tick.
        Add<Timer>(t => (t.Time, t.Loop, t.RandomEventChance) = (0.1f, true, 1)).OnTimerComplete.AddListener(() => ticks++);
        var never = Add<Timer>(t => t.Time = 0.1f);
        // Adding 100 makes any firing of this timer visible in ticks, and the assertions expect it
        // never completes here.
        never.OnTimerComplete.AddListener(() => ticks += 100);
        Step(5);
        Assert.Equal(0, ticks);
        Step();
        Assert.Equal(1, ticks);
        Step(5);
        Assert.Equal(2, ticks);

        var counter = new int[1];
        var routine = CoroutineRunner.StartCoroutine(Count(counter));
        Step(3);
        // Four after three steps: the first increment happens when the coroutine is started, then
        // one per step.
        Assert.Equal(4, counter[0]);
        CoroutineRunner.StopCoroutine(routine);
        // After StopCoroutine the step must not advance it, so the count stays at 4.
        Step();
        Assert.Equal(4, counter[0]);
        // The runner lives on a hidden object named after the class, flagged so it is neither
        // saved nor editable.
        Assert.Equal(HideFlags.DontSave | HideFlags.NotEditable, Find<Transform>(nameof(CoroutineRunner)).gameObject.hideFlags);
    }

    [Fact]
    public void Trigger_callbacks_forward_enter_stay_and_exit_of_the_target_tag()
    {
        var trigger = Add<TriggerCallbacks>(t =>
        {
            t.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            t.TargetTag = "Player";
        });
        var events = new System.Collections.Generic.List<string>();
        trigger.TriggerEnter.AddListener(c => events.Add("enter " + c.name));
        trigger.TriggerStay.AddListener(c => events.Add("stay " + c.name));
        trigger.TriggerExit.AddListener(c => events.Add("exit " + c.name));
        var player = new GameObject("Player") { tag = "Player" }.AddComponent<SphereCollider>();
        var crate = new GameObject("Crate").AddComponent<SphereCollider>();
        // Both colliders start above the trigger, so the first step records nothing.
        player.transform.position = crate.transform.position = new Vector3(0, 5, 0);
        Step();
        player.transform.position = crate.transform.position = Vector3.zero;
        // Moving into the trigger yields enter on the first step and stay on the second. The crate
        // is there too, but its events are filtered out because it lacks the target tag.
        Step(2);
        player.transform.position = new Vector3(0, 5, 0);
        // Only the player leaves, so the expected list ends with one exit.
        Step();
        Assert.Equal(new[] { "enter Player", "stay Player", "exit Player" }, events);
    }

    [Fact]
    public void Callbacks_drivers_and_camera_helpers_follow_their_sources()
    {
        int enabled = 0, disabled = 0;
        // The enable listener is attached inside wire because activation happens inside Add;
        // attached afterwards it would miss that call.
        var callbacks = Add<BehaviorCallbacks>(b => b.OnEnabled.AddListener(() => enabled++));
        callbacks.OnDisabled.AddListener(() => disabled++);
        callbacks.enabled = false;
        Assert.Equal((1, 1), (enabled, disabled));

        var material = new Material();
        Add<MaterialPropertyDriver>(d => d.Properties = new[] { new MaterialPropertyDriver.MaterialProperty { Material = material, Name = "_Glow", Value = 2 } });
        var overlay = new GameObject().AddComponent<Camera>();
        var stack = Add<CameraStack>(s => s.GetComponent<Camera>().fieldOfView = 70);
        stack.Data.cameraStack.Add(overlay);
        Add<CinemachineFOV>(_ => { }).FieldofView = 50;
        Step();
        // The driver wrote its configured value onto the material during the step.
        Assert.Equal(2, material.GetFloat("_Glow"));
        // The stack copied its own camera's field of view, 70, onto the overlay camera it lists.
        Assert.Equal(70, overlay.fieldOfView);
        // Single expects exactly one CinemachineCamera in the scene, carrying the 50 set on
        // CinemachineFOV.
        Assert.Equal(50, Engine.FindAll<CinemachineCamera>().Single().Lens.FieldOfView);
        stack.Data.renderType = CameraRenderType.Overlay;
        Step();
        // Once the camera is an overlay itself, the next step turns the stack component off.
        Assert.False(stack.enabled);
    }

    [Fact]
    public void InputEvent_fires_on_its_action_and_for_a_vector_only_toward_its_direction()
    {
        int jumps = 0, ups = 0;
        Add<InputEvent>(e => (e.Provider, e.Action) = (Game.Provider, "Jump")).Event.AddListener(() => jumps++);
        Add<InputEvent>(e => (e.Provider, e.Action, e.ActionIsVector2, e.ActionDirection) = (Game.Provider, "Move", true, Vector2.up)).Event.AddListener(() => ups++);
        Hold("<Keyboard>/space");
        // Holding d points Move to the right, not up, so only the jump listener has fired.
        Hold("<Keyboard>/d");
        Assert.Equal((1, 0), (jumps, ups));
        Hold("<Keyboard>/w");
        Assert.Equal((1, 1), (jumps, ups));
    }

    [Fact]
    public void Utility_calls_compute_as_documented()
    {
        Assert.Equal(new Vector3(1, 0, 0), new[] { new Vector3(5, 0, 0), new Vector3(1, 0, 0) }.Closest(Vector3.zero));
        // The point projects onto the segment from 0 to 3 at x = 1.5, which is the distance
        // returned.
        Assert.Equal(1.5f, MathUtility.DistanceOnSegment(Vector3.zero, new Vector3(3, 0, 0), new Vector3(1.5f, 2, 0)));
        Assert.Equal(new Vector3(2, 0, 0), MathUtility.PointOnLine(Vector3.zero, Vector3.right, new Vector3(2, 5, 0)));
        // The distance here is 1. The result is 1 when that is below the threshold (2), 0 when
        // equal (1) and -1 when above (0.5).
        Assert.Equal((1, 0, -1), (MathUtility.FastDist(Vector3.zero, Vector3.right, 2), MathUtility.FastDist(Vector3.zero, Vector3.right, 1), MathUtility.FastDist(Vector3.zero, Vector3.right, 0.5f)));
        var camera = new GameObject().transform;
        // A point 4 units straight ahead maps to the viewport centre, keeping its depth as z; a
        // point behind the camera gives null.
        Assert.Equal(new Vector3(0.5f, 0.5f, 4), MathUtility.CustomWorldToViewportPoint(new Vector3(0, 0, 4), camera, 60, 1));
        Assert.Null(MathUtility.CustomWorldToViewportPoint(new Vector3(0, 0, -4), camera, 60, 1));
        var deriv = new Quaternion(0, 0, 0, 0);
        var rotation = Quaternion.identity;
        for (int i = 0; i < 200; i++) rotation = MathUtility.SmoothDamp(rotation, Quaternion.Euler(0, 90, 0), ref deriv, 0.1f);
        // After 200 damped steps with smooth time 0.1 the yaw has settled at 90, compared to one
        // decimal place.
        Assert.Equal(90, rotation.eulerAngles.y, 1);

        var box = new GameObject().AddComponent<BoxCollider>();
        var capsule = new GameObject().AddComponent<CapsuleCollider>();
        var sphere = new GameObject().AddComponent<SphereCollider>();
        // This relies on default sizes: a point on the box's face counts as inside, the sphere
        // excludes it, and the capsule contains a point 0.9 up its axis.
        Assert.True(box.Contains(new Vector3(0.5f, 0, 0)) && !sphere.Contains(new Vector3(0.5f, 0, 0)) && capsule.Contains(new Vector3(0, 0.9f, 0)));
        Assert.True(PhysicsUtility.CheckOverlap(box, sphere));
        capsule.transform.position = new Vector3(3, 0, 0);
        Assert.False(PhysicsUtility.CheckOverlap(box, capsule));
        var body = box.gameObject.AddComponent<Rigidbody>();
        var child = new GameObject().AddComponent<SphereCollider>();
        child.transform.SetParent(box.transform);
        // The child collider has no Rigidbody of its own, so the lookup is expected to find the
        // one on its parent.
        Assert.True(child.PhysicsTryGetComponent(out Rigidbody found) && found == body);
        var joint = new GameObject().AddComponent<ConfigurableJoint>();
        // Also configures the source joint inline; Copy must carry its connectedBody across.
        joint.Copy(new GameObject().AddComponent<ConfigurableJoint>().Also(j => j.connectedBody = body));
        Assert.Same(body, joint.connectedBody);

        // Out-of-range indices clamp to the ends: -1 gives the first element and 7 the last.
        Assert.Equal((1, 3), (new[] { 1, 2, 3 }.ClampElement(-1), new[] { 1, 2, 3 }.ClampElement(7)));
        Assert.True(ReflectionUtility.GetMemberInfoValue(new Tetherable(), typeof(Tetherable).GetField("MaxTetherCount"), out int max) && max == 2);
        // Reading the same int field into a float is expected to fail and return false.
        Assert.False(ReflectionUtility.GetMemberInfoValue(new Tetherable(), typeof(Tetherable).GetField("MaxTetherCount"), out float _));
        var flag = new Flag(true);
        // A Flag set to true reads true once, and the next read gives false.
        Assert.Equal((true, false), (flag.Read(), flag.Read()));
        // Mask 2 has only bit 1 set, so it holds layer 1 and not layer 2; -1 has every bit set.
        Assert.True(((LayerMask)(-1)).Contains(7) && !((LayerMask)2).Contains(2));
        Rigidbody cache = null;
        Assert.Same(body, box.gameObject.AddComponent<Tetherable>().GetCache(ref cache));
    }

    [Fact]
    public void Binding_info_resolves_composites_from_their_parts_and_rejects_foreign_bindings()
    {
        var move = Game.Provider.GetAction("Move");
        // bindings[2] is a part inside the composite, and its info resolves up to the enclosing
        // Vector2 composite with all four parts.
        var info = move.GetBindingInfo(move.bindings[2]);
        Assert.Equal(BindingType.Vector2Composite, info.Type);
        Assert.Equal(new[] { "up", "down", "left", "right" }, info.CompositeBindings.Select(b => b.name));
        Assert.Equal(BindingType.Plain, move.GetBindingInfo(move.bindings[5]).Type);
        // The keyboard scheme is controlSchemes[0]. The composite at bindings[0] belongs to it;
        // the stick binding at bindings[5] does not.
        Assert.Equal(4, move.StrictBindingIndex(move.bindings[4]));
        var keyboard = Game.Provider.InputActions.controlSchemes[0];
        Assert.True(move.HasControlScheme(move.bindings[0], keyboard) && !move.HasControlScheme(move.bindings[5], keyboard));
        var jump = Game.Provider.GetAction("Jump");
        // A binding taken from another action is rejected with an exception.
        Assert.ThrowsAny<System.Exception>(() => move.GetBindingInfo(jump.bindings[0]));
    }
}

static class TestExtensions
{
    /// <summary>
    /// Runs action on value and returns the same value, so an object can be created and configured
    /// inside one expression.
    /// </summary>
    public static T Also<T>(this T value, System.Action<T> action)
    {
        action(value);
        return value;
    }
}
