/*
 * Holds a single list of consumable data entries.
 */
using System.Collections.Generic;

// List data
public class ConsumablesData {
	public List<ConsumableData> consumables;
}
