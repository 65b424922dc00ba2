/*
 * Holds static data only: a rule table in which every entry has a "name" anchored
 * regular-expression pattern, and some entries add an empty-string "link", a float "chance" or a
 * "condition" predicate over a GameObject. Alongside it are two predicates based on an object's
 * scale, three constants and a list of two names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using OCL.Collections;
using Trinity;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// Rule values are stored as object, so a float such as 40.0f comes back boxed and must be unboxed
/// as float; casting it straight to double or int throws InvalidCastException.
/// </summary>
public class SceneProcessor
{
	public const string trimPostfix = "_trimmed";
	private const string trimDirectory = "Trimmed";
	private const float linkDistance = 1.5f;
	/// <summary>
	/// Uses the magnitude of the local scale vector: a unit scale (1,1,1) gives about 1.73 and is
	/// not scaled up, while (2,1,1) gives about 2.45 and is.
	/// </summary>
	private static Predicate<GameObject> isScaledUp = (obj) => { return obj.transform.localScale.magnitude > 2f; };
	/// <summary>
	/// Calls isScaledUp each time it runs, so the two predicates always give opposite answers, and
	/// the two "^Monitor_Off" rules use them as a complementary pair. Both fields must stay above
	/// trimWhat, because static initializers run in textual order, and a field declared below the
	/// list would still be null when the list stores it.
	/// </summary>
	private static Predicate<GameObject> notScaledUp = new Predicate<GameObject>((obj) => { return !isScaledUp(obj); });

	//If reorganize, please pay attention that trimWhat.Last contains "link" with empty value
	private static List<Dictionary<string, object>> trimWhat = new List<Dictionary<string, object>>
	{
		new Dictionary<string, object> {{"name", "^EyeCandy$"}},
		new Dictionary<string, object> {{"name", "^Airbox"}},
		new Dictionary<string, object> {{"name", "^FX$"}},
		new Dictionary<string, object> {{"name", "^FX_"}},
		new Dictionary<string, object> {{"name", @"^b\) \{Type:GetItems\}"}},
		new Dictionary<string, object> {{"name", @"^d\) \{Type:KillAll\}"}},
		new Dictionary<string, object> {{"name", @"^f\) \{Type:Escort\}"}},
		new Dictionary<string, object> {{"name", @"^h\) \{Type:Rescue\}"}},
		new Dictionary<string, object> {{"name", "^Lamp_Ceiling"}},
		new Dictionary<string, object> {{"name", "^Lamp_"}},
		new Dictionary<string, object> {{"name", "^Access_Panel_"}, {"link", string.Empty}},
		new Dictionary<string, object> {{"name", "^Server_Panel"}},
		new Dictionary<string, object> {{"name", "^Dead_Bodies$"}},
		new Dictionary<string, object> {{"name", "^BloodSphash"}},
		new Dictionary<string, object> {{"name", "^LightGlow"}},
		new Dictionary<string, object> {{"name", "^Decal_"}},
		new Dictionary<string, object> {{"name", "^Background_"}},
		new Dictionary<string, object> {{"name", "^Roof_Aggregate"}},
		new Dictionary<string, object> {{"name", "^Obj_Air_Conditioner"}},
		new Dictionary<string, object> {{"name", "^Obj_Metal_Shield"}},
		new Dictionary<string, object> {{"name", "^Obj_Plank"}},
		new Dictionary<string, object> {{"name", "^Roof_Airbox"}},
		new Dictionary<string, object> {{"name", "^Obj_.*_Shield_"}, {"chance", 40.0f}},
		new Dictionary<string, object> {{"name", "^Raven"}},
		new Dictionary<string, object> {{"name", "^Body_Bag"}},
		new Dictionary<string, object> {{"name", "^Obj_Carton"}},
		new Dictionary<string, object> {{"name", "^zombie_.*_dead_"}},
		new Dictionary<string, object> {{"name", "^Clone_Complex_Pipe"}},
		new Dictionary<string, object> {{"name", "^Clone_Complex_Rail"}},
		new Dictionary<string, object> {{"name", "^Clone_Complex_Lock"}},
		new Dictionary<string, object> {{"name", "^Clone_Complex_Support"}},
		new Dictionary<string, object> {{"name", "^Clone_Tube_Down_..$"}},
		new Dictionary<string, object> {{"name", "^Clone_Tube_Top_..$"}},
		new Dictionary<string, object> {{"name", "^Clone_Complex_Caps_Top"}},
		new Dictionary<string, object> {{"name", "^Computer_Block"}, {"chance", 50.0f}},
		new Dictionary<string, object> {{"name", "^Computer_Keyboard$"}, {"link", string.Empty}},
		new Dictionary<string, object> {{"name", "^Shelves"}, {"chance", 40.0f}},
		new Dictionary<string, object> {{"name", "^Monitor_Off"}, {"condition", notScaledUp}, {"chance", 70.0f}},
		new Dictionary<string, object> {{"name", "^Monitor_Off"}, {"condition", isScaledUp}},
		new Dictionary<string, object> {{"name", "^Monitor_Off_Float"}, {"condition", notScaledUp}},
		new Dictionary<string, object> {{"name", "^Monitor_Locked_Float$"}, {"link", string.Empty}},
		new Dictionary<string, object>
			{{"name", "^Monitor_Research_._Float$"}, {"link", string.Empty}, {"condition", notScaledUp}},
		new Dictionary<string, object> {{"name", "^Monitor_Research_.$"}, {"link", string.Empty}, {"chance", 30.0f}},
		new Dictionary<string, object> {{"name", "^Server_"}, {"link", string.Empty}, {"chance", 25.0f}},
	};

	/// <summary>
	/// Plain strings with no anchors, unlike the patterns in the rule table.
	/// </summary>
	private static List<string> linkerNames = new List<string>() { "GetItem", "ActivateItem" };
}
