/*
 * Stackable item IDs: food from 1000, drinks from 2000, each counting up by one.
 */
namespace GameCodeShared
{
	public enum StackableItemID
	{
		Stackable_None = 0,
		
		Food_Banana = 1000,
		Food_Carrot,
		Food_MeatyKibble,
		Food_FishyKibble,
		Food_Veggie_Kibble,
		Food_Steak,
		Food_ChickenDrumstick,
		
		Drink_Water = 2000,
		Drink_MineralWater,
		Drink_Milk,
	}
}
