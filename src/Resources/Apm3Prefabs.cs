/*
 * Builds the cabinet screens that Apm3Module loads from Resources/apm3: the network and card
 * reader status (AllDotNetUI), the message window (Apm3MessageWindow) and the card read screen
 * (AimeLoadUI), with the children and the references their components read. Art is placeholder
 * sprites.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Apm3Prefabs
{
	/// <summary>
	/// The Apm3AllDotNetUI fields are filled by name through Set, so each string must exactly match
	/// a field of that class. All the texts and images hang under IconGroup.
	/// </summary>
	[PrefabBuilder("apm3/AllDotNetUI")]
	static GameObject BuildAllDotNetUI()
	{
		GameObject root = new GameObject("AllDotNetUI");
		Apm3AllDotNetUI ui = root.AddComponent<Apm3AllDotNetUI>();
		GameObject icon_group = Child("IconGroup", root);
		Set(ui, "_alldotnet_icon_group", icon_group.transform);
		Set(ui, "_alldotnet_icon_img", Child("AllDotNetIcon", icon_group).AddComponent<Image>());
		Set(ui, "_alldotnet_mes_text", Child("AllDotNetText", icon_group).AddComponent<Text>());
		Set(ui, "_aime_mes_bg_img", Child("AimeBg", icon_group).AddComponent<Image>());
		Set(ui, "_aime_mes_text", Child("AimeText", icon_group).AddComponent<Text>());
		Set(ui, "net_state_icon", Sprites("apm3/net_state_", 6));
		return root;
	}

	[PrefabBuilder("apm3/Apm3MessageWindow")]
	static GameObject BuildMessageWindow()
	{
		GameObject root = new GameObject("Apm3MessageWindow");
		root.AddComponent<Image>();
		root.AddComponent<CanvasGroup>();
		Child("MainText", root).AddComponent<Text>();
		root.AddComponent<Apm3MessageWindow>();
		return root;
	}

	[PrefabBuilder("apm3/AimeLoadUI")]
	static GameObject BuildAimeLoadUI()
	{
		GameObject root = new GameObject("AimeLoadUI");
		GameObject panel = Child("Panel", root);
		GameObject count_down = Child("CountDownGroup", panel);
		Child("Num_1", count_down).AddComponent<Image>();
		Child("Num_0", count_down).AddComponent<Image>();
		Apm3AimeLoad load = root.AddComponent<Apm3AimeLoad>();
		Set(load, "ConfirmFeliCaDBObj", Child("ConfirmFeliCaDB", panel));
		Set(load, "ConfirmAimeDBObj", Child("ConfirmAimeDB", panel));
		GameObject yesno = Child("YesNoGroup", panel);
		Set(load, "yesno_select_obj", yesno.AddComponent<CanvasGroup>());
		// Both arrays keep Yes at index 0 and No at index 1, so a cursor and its button share an
		// index.
		Set(load, "yesno_cursor_img", new Image[] { Child("YesCursor", yesno).AddComponent<Image>(), Child("NoCursor", yesno).AddComponent<Image>() });
		Set(load, "yesno_btn", new Button[] { Child("YesButton", yesno).AddComponent<Button>(), Child("NoButton", yesno).AddComponent<Button>() });
		Set(load, "main_text", Child("MainText", panel).AddComponent<Text>());
		Set(load, "title_text", Child("TitleText", panel).AddComponent<Text>());
		Set(load, "body_text", Child("BodyText", panel).AddComponent<Text>());
		Set(load, "count_down_num_sprite", Sprites("apm3/count_down_", 10));
		Set(load, "_touche_icon_img", Child("TouchIcon", panel).AddComponent<Image>());
		return root;
	}

	internal static GameObject Child(string name, GameObject parent)
	{
		// Passing false to SetParent keeps the new object's default local position, rotation and
		// scale under the parent, instead of preserving a world position.
		GameObject obj = new GameObject(name);
		obj.transform.SetParent(parent.transform, false);
		return obj;
	}

	static Sprite[] Sprites(string name, int count)
	{
		Sprite[] sprites = new Sprite[count];
		// Loads name + 0 up to name + (count - 1), so ("apm3/count_down_", 10) gives count_down_0
		// to count_down_9. Any sprite that is not found stays null in its slot.
		for (int i = 0; i < count; i++) { sprites[i] = Resources.Load<Sprite>(name + i); }
		return sprites;
	}

	/// <summary>
	/// Sets a serialized field, as the prefab file would.
	/// </summary>
	internal static void Set(object target, string field, object value)
	{
		// GetField sees public and non-public instance fields of the object's runtime type, but
		// not private fields declared on a base class. An unknown name makes GetField return null
		// and SetValue then throws, as it also does for a value of the wrong type.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}
}
