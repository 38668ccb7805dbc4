/*
 * Checks three singleton base classes through their Instance property, running frames with
 * Host.Step so that each component's lifecycle has run before the assertions. A second Counter
 * loses only its component, a destroyed instance is made again on demand, and a later Keeper loses
 * its whole object.
 */
using UnityEngine;
using Xunit;

public class SingletonTests : GameTest
{
    public class Counter : AbstractSingleton<Counter>
    {
        public int Made;

        protected override void OnSingletonMade()
        {
            Made++;
        }
    }

    public class Keeper : PersistentMonoBehaviour<Keeper>
    {
        public bool Initialised;

        protected override void Init()
        {
            Initialised = true;
        }
    }

    public class Popup : SingletonPrefab<Popup>
    {
    }

    [Fact]
    public void InstanceIsMadeOnceAndASecondComponentIsDestroyed()
    {
        Counter first = Counter.Instance;
        Assert.Same(first, Counter.Instance);
        Assert.Equal("Counter", first.gameObject.name);

        GameObject other = new GameObject("Other");
        Counter second = other.AddComponent<Counter>();
        Host.Step();

        // Unity's overloaded == reports a destroyed component as null, while the GameObject named
        // Other is kept.
        Assert.True(second == null);
        Assert.True(other != null);
        Assert.Same(first, Counter.Instance);
        // Made counts OnSingletonMade calls on the kept instance, so the duplicate added none.
        Assert.Equal(1, first.Made);
    }

    [Fact]
    public void SceneInstanceIsAdoptedAndADestroyedOneIsRemade()
    {
        Counter inScene = new GameObject("Scene").AddComponent<Counter>();
        Assert.Same(inScene, Counter.Instance);

        Object.Destroy(inScene.gameObject);
        Host.Step();

        // Reading Instance after the destroy yields a new object instead of the destroyed one.
        Counter made = Counter.Instance;
        Assert.True(made != null);
        Assert.NotSame(inScene, made);
    }

    [Fact]
    public void SingletonPrefabLoadsThePrefabNamedAfterItsType()
    {
        Popup popup = Popup.Instance;

        Assert.True(popup != null);
        Assert.StartsWith("Single ", popup.name);
        Assert.Same(popup, Popup.Instance);
    }

    [Fact]
    public void PersistentBehaviourDestroysALaterObject()
    {
        Keeper first = new GameObject("First").AddComponent<Keeper>();
        GameObject later = new GameObject("Later");
        later.AddComponent<Keeper>();
        Host.Step();

        Assert.Same(first, Keeper.Instance);
        Assert.True(first.Initialised);
        // Unlike Counter's duplicate, the whole later GameObject is gone.
        Assert.True(later == null);
    }
}
