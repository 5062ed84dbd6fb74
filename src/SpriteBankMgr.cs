/*
 * Finds sprites by name in the sprite banks that scenes load. The art itself is not part of the
 * sources, so each sprite is the engine's placeholder of that name; GetSprite without a bank
 * looks in every loaded bank. Sprites are cached per bank until UnloadBank drops the bank.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteBankMgr : SingletonMonoBehaviour<SpriteBankMgr>
{
	private readonly Dictionary<string, Dictionary<string, Sprite>> m_Banks = new Dictionary<string, Dictionary<string, Sprite>>();

	public Sprite GetSprite(string name)
	{
		foreach (Dictionary<string, Sprite> bank in m_Banks.Values)
		{
			if (bank.TryGetValue(name, out Sprite spr)) { return spr; }
		}
		return GetSprite(GameDefine.eBank.Common, name);
	}

	public Sprite GetSprite(GameDefine.eBank bank, string name)
	{
		string bank_name = GameDefine.BankNameTbl[(int)bank];
		if (!m_Banks.TryGetValue(bank_name, out Dictionary<string, Sprite> sprites))
		{
			sprites = m_Banks[bank_name] = new Dictionary<string, Sprite>();
		}
		if (!sprites.TryGetValue(name, out Sprite spr))
		{
			spr = sprites[name] = Resources.Load<Sprite>(bank_name + "/" + name);
		}
		return spr;
	}

	public void UnloadBank(GameDefine.eBank bank)
	{
		m_Banks.Remove(GameDefine.BankNameTbl[(int)bank]);
	}
}
