/*
 * A reward of a given type with a quantity, an id and an info text id; quantity defaults to 1 and
 * id to 0.
 */
using UnityEngine;

public class SpecialEventReward {

	public enum Type { 
		Common, 
		Premium, 
		Vip, 
		Coins, 
		RandomCard,
		ExtraItem 
	}

	public SpecialEventReward.Type type;
	public int quantity;
	public int id;
	public string infoTextId;

	public SpecialEventReward(Type type, string infoTextId, int quantity = 1, int id = 0) {
		this.type = type;
		this.quantity = quantity;
		this.infoTextId = infoTextId;
		this.id = id;
	}

	public override string ToString() {
		// Quantity is shown only above 1, so five coins print "Coins 5" and a single common reward
		// prints "Common".
		return type + (quantity > 1 ? " " + quantity : string.Empty);
	}
}
