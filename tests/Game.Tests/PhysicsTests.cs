using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A racer-like circle on the 2D physics stand-in: thrust in FixedUpdate, messages recorded.
    public class PhysicsProbe : MonoBehaviour
    {
        public Vector2 thrust;
        public readonly List<string> log = new List<string>();
        public Vector2 contactNormal;
        void FixedUpdate() { if (thrust != Vector2.zero) GetComponent<Rigidbody2D>().AddForce(thrust); }
        void OnCollisionEnter2D(Collision2D c) { log.Add("hit " + c.collider.name); contactNormal = c.contacts[0].normal; }
        void OnTriggerEnter2D(Collider2D other) => log.Add("enter " + other.name);
        void OnTriggerExit2D(Collider2D other) => log.Add("exit " + other.name);
    }

    public class PhysicsTests
    {
        static PhysicsProbe Racer(Vector2 thrust)
        {
            var go = new GameObject("Racer");
            var body = go.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            body.drag = 0.5f;
            go.AddComponent<CircleCollider2D>().radius = 0.3f;
            var probe = go.AddComponent<PhysicsProbe>();
            probe.thrust = thrust;
            return probe;
        }

        [Fact]
        public void ThrustingCircleIsStoppedByAnEdgeWallAndToldOnce()
        {
            Engine.Reset();
            var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("TrackGeometry") };
            wall.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-10f, 5f), new Vector2(10f, 5f) };
            PhysicsProbe racer = Racer(new Vector2(0f, 40f));

            Engine.Run(3f);

            Vector2 pos = racer.transform.position;
            Assert.InRange(pos.y, 4.65f, 4.701f);
            Assert.InRange(racer.GetComponent<Rigidbody2D>().velocity.y, -0.01f, 0.01f);
            Assert.Equal(new[] { "hit Wall" }, racer.log);
            Assert.True(racer.contactNormal == Vector2.down);
            RaycastHit2D ahead = Physics2D.Raycast(pos, Vector2.up, 1f, 1 << LayerMask.NameToLayer("TrackGeometry"));
            Assert.True(ahead && ahead.collider.name == "Wall" && ahead.normal == Vector2.down);
            Assert.InRange(ahead.fraction, 0.29f, 0.36f);
            Assert.False(Physics2D.Raycast(pos, Vector2.up, 1f, 1 << LayerMask.NameToLayer("TrackLines")));
        }

        [Fact]
        public void CirclePassingThroughATriggerZoneGetsEnterThenExit()
        {
            Engine.Reset();
            var zone = new GameObject("Zone");
            var box = zone.AddComponent<BoxCollider2D>();
            box.size = new Vector2(2f, 2f);
            box.isTrigger = true;
            PhysicsProbe zoneProbe = zone.AddComponent<PhysicsProbe>();
            PhysicsProbe racer = Racer(Vector2.zero);
            racer.transform.position = new Vector3(-4f, 0f, 0f);
            racer.GetComponent<Rigidbody2D>().velocity = new Vector2(6f, 0f);

            Engine.Run(0.75f);
            Assert.Equal(new[] { "enter Zone" }, racer.log);
            Engine.Run(1.5f);

            Assert.Equal(new[] { "enter Zone", "exit Zone" }, racer.log);
            Assert.Equal(new[] { "enter Racer", "exit Racer" }, zoneProbe.log);
            Assert.True(racer.transform.position.x > 2f);
        }
    }
}
