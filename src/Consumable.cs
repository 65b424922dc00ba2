using UnityEngine;

//----------------------------------------------------------------------------
// A consumable of the player in a mission (medkits, drones, abilities, ...), made from its ConsumableData
// by PlayerConsumables. The stock is the player's save: consuming one uses one up.

public class Consumable
{
	protected ConsumableData _data;
	protected Player _player;

	private Texture _hudIconTexture;

	public Consumable(ConsumableData data)
	{
		_data = data;
	}

	public string id
	{
		get { return _data.id; }
	}

	public int count
	{
		get { return Singleton.playerInfo.consumables.GetConsumableCount(id); }
	}

	public Texture hudIconTexture
	{
		get
		{
			if (_hudIconTexture == null && !string.IsNullOrEmpty(_data.hudIcon))
				_hudIconTexture = Resources.Load(_data.hudIcon, typeof(Texture)) as Texture;

			return _hudIconTexture;
		}
	}

	public virtual void Init(Player player)
	{
		_player = player;
	}

	public virtual void ApplyUpgrade(UpgradeTreeData.StatNodeData upgrade)
	{
	}

	// the abilities are offered by the active pause
	public virtual bool IsShownInActivePause()
	{
		return false;
	}

	public virtual bool IsReadyToConsume()
	{
		return count > 0;
	}

	// 1 when it can be used again
	public virtual float GetRechargeProgress()
	{
		return 1f;
	}

	public void Consume()
	{
		if (!IsReadyToConsume())
			return;

		OnConsume();
		OnConsumed();

		Singleton.events.onConsumed(_player, this);
	}

	protected virtual void OnConsume()
	{
	}

	// uses one up
	protected virtual void OnConsumed()
	{
		Singleton.playerInfo.consumables.ChangeConsumableCount(id, -1);
	}
}
