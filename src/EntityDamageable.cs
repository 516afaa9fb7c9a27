// Damageable Entity: an entity with health, destroyed once when its health runs out

public abstract class EntityDamageable : WorldEntityBehaviour
{
	public float Health;
	bool healthDepleted = false;

	/// <summary>
	/// Lowers Health by amount; the first time it reaches zero or less, EntityDestroyed runs.
	/// Later damage does nothing more.
	/// </summary>
	public void Damage(WorldEntity source, float amount)
	{
		if (healthDepleted)
			return;

		Health -= amount;
		if (Health <= 0)
		{
			healthDepleted = true;
			EntityDestroyed();
		}
	}

	protected override void EntityUpdate()
	{
	}

	protected virtual void EntityDestroyed()
	{
	}
}
