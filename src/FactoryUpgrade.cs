/*
 * Shows a UI Image for one of four factory upgrade levels in player data, chosen by upgradeID.
 * Start caches the Image and tracking service, registers UpdateLevel against the chosen level
 * value, applies the matching sprite and places the object by prestige count. OnDestroy
 * unregisters the same level and callback pair. At level 0 the image is hidden; otherwise it shows
 * the last sprite whose levelUnlock is at or below the level.
 */
using UnityEngine;

public class FactoryUpgrade : MonoBehaviour
{
	/// <summary>
	/// Values other than 1 to 4 leave level at 0, so the image stays hidden and nothing is tracked.
	/// </summary>
	public int upgradeID = 1;
	public MachineUnlockSprite[] upgradeSprites;
	public Vector2[] vPrestiges;
	private UnityEngine.UI.Image image;
	private TrackingService trackingService;

	private void Start()
	{
		trackingService = ServiceCenter.Instance.GetService<TrackingService>();
		image = GetComponent<UnityEngine.UI.Image>();
		int level = 0;
		if (upgradeID == 1)
		{
			level = ServiceCenter.Instance.playerData.factoryUpgrade1Level.value;
			trackingService.AddTracking(ServiceCenter.Instance.playerData.factoryUpgrade1Level, UpdateLevel);
		}
		else if (upgradeID == 2)
		{
			level = ServiceCenter.Instance.playerData.factoryUpgrade2Level.value;
			trackingService.AddTracking(ServiceCenter.Instance.playerData.factoryUpgrade2Level, UpdateLevel);
		}
		else if (upgradeID == 3)
		{
			level = ServiceCenter.Instance.playerData.factoryUpgrade3Level.value;
			trackingService.AddTracking(ServiceCenter.Instance.playerData.factoryUpgrade3Level, UpdateLevel);
		}
		else if (upgradeID == 4)
		{
			level = ServiceCenter.Instance.playerData.factoryUpgrade4Level.value;
			trackingService.AddTracking(ServiceCenter.Instance.playerData.factoryUpgrade4Level, UpdateLevel);
		}

		if (level == 0)
		{
			image.enabled = false;
		}
		else
		{
			image.enabled = true;
			if (upgradeSprites != null)
			{
				for (int i = 0; i < upgradeSprites.Length; i++)
				{
					// The loop stops at the first entry above the level, so order matters: with
					// unlocks 1, 3, 5 and level 4, the second sprite is kept.
					if (upgradeSprites[i].levelUnlock > level)
					{
						break;
					}

					image.sprite = upgradeSprites[i].sprite;
					image.SetNativeSize();
				}
			}
		}

		// Integer division gives one vPrestiges entry per three prestiges: counts 0 to 2 use index
		// 0 and 3 to 5 use index 1; without an entry the position is left unchanged.
		if (vPrestiges != null && ServiceCenter.Instance.playerData.prestigeCount / 3 < vPrestiges.Length)
		{
			// Stored positions are scaled down, so (200, -50) becomes (2, -0.5).
			transform.position = vPrestiges[ServiceCenter.Instance.playerData.prestigeCount / 3] * 0.01f;
		}
		else
		{
			Debug.Log("No Prestige Position.");
		}
	}

	/// <summary>
	/// Removal must use the same level field and UpdateLevel delegate that Start added.
	/// </summary>
	private void OnDestroy()
	{
		if (upgradeID == 1)
		{
			trackingService.RemoveTracking(ServiceCenter.Instance.playerData.factoryUpgrade1Level, UpdateLevel);
		}
		else if (upgradeID == 2)
		{
			trackingService.RemoveTracking(ServiceCenter.Instance.playerData.factoryUpgrade2Level, UpdateLevel);
		}
		else if (upgradeID == 3)
		{
			trackingService.RemoveTracking(ServiceCenter.Instance.playerData.factoryUpgrade3Level, UpdateLevel);
		}
		else if (upgradeID == 4)
		{
			trackingService.RemoveTracking(ServiceCenter.Instance.playerData.factoryUpgrade4Level, UpdateLevel);
		}
	}

	/// <summary>
	/// Repeats Start's show-or-hide and sprite choice for the tracked level, without repositioning.
	/// </summary>
	private void UpdateLevel()
	{
		int level = 0;
		if (upgradeID == 1)
		{
			level = ServiceCenter.Instance.playerData.factoryUpgrade1Level.value;
		}
		else if (upgradeID == 2)
		{
			level = ServiceCenter.Instance.playerData.factoryUpgrade2Level.value;
		}
		else if (upgradeID == 3)
		{
			level = ServiceCenter.Instance.playerData.factoryUpgrade3Level.value;
		}
		else if (upgradeID == 4)
		{
			level = ServiceCenter.Instance.playerData.factoryUpgrade4Level.value;
		}

		if (level == 0)
		{
			image.enabled = false;
		}
		else
		{
			image.enabled = true;
			if (upgradeSprites != null)
			{
				for (int i = 0; i < upgradeSprites.Length; i++)
				{
					if (upgradeSprites[i].levelUnlock > level)
					{
						break;
					}

					image.sprite = upgradeSprites[i].sprite;
					image.SetNativeSize();
				}
			}
		}
	}

	/// <summary>
	/// Can run before Start has cached the Image, so it fetches it on demand; it returns the
	/// current sprite even when the image is disabled.
	/// </summary>
	public Sprite GetCurrentSprite()
	{
		if (image == null)
		{
			image = GetComponent<UnityEngine.UI.Image>();
		}
		return image.sprite;
	}
}
