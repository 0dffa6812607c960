/*
 * Checks that Zigfrak.Throw reaches the subscribers of an event and the object it is about,
 * calling OnEvent on each, and nobody else. Ear records every event name it hears.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The galaxy's event bus, through the game's own Zigfrak.Sub and Zigfrak.Throw.</summary>
[Collection("Engine in this process")]
public class EventBusTests
{
	public class Ear : MonoBehaviour
	{
		public List<ZigEvent> heard = new List<ZigEvent>();
		public void OnEvent(RegistrarEvent e) { heard.Add(e.eventName); }
	}

	[Fact]
	public void ThrownEventReachesSubscribersAndTheObjectsItIsAboutOnly()
	{
		// A Registrar object and Zigfrak.started are set before any Sub or Throw call.
		new GameObject("Registrar").AddComponent<Registrar>();
		Zigfrak.started = true;
		Ear subscriber = new GameObject("Subscriber").AddComponent<Ear>(), item = new GameObject("Item").AddComponent<Ear>(), bystander = new GameObject("Bystander").AddComponent<Ear>();
		Zigfrak.Sub(ZigEvent.AddedItemToInventory, subscriber.gameObject);
		// Subscribing twice must still deliver the event only once.
		Zigfrak.Sub(ZigEvent.AddedItemToInventory, subscriber.gameObject);
		Zigfrak.Throw(ZigEvent.AddedItemToInventory, item.gameObject, null);
		Assert.Equal(new[] { ZigEvent.AddedItemToInventory }, subscriber.heard);
		Assert.Equal(new[] { ZigEvent.AddedItemToInventory }, item.heard);
		Assert.Empty(bystander.heard);
		// AbortedMission has no subscription, so the subscriber's list stays at one entry.
		Zigfrak.Throw(ZigEvent.AbortedMission, item.gameObject, null);
		Assert.Single(subscriber.heard);
	}
}
