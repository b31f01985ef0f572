/*
 * Shows the equipped consumable and uses it when pressed. The equipped item lives in the
 * PlayerPrefs key Equipped consumable. Update polls that key every frame and redraws only when the
 * value changes, so other code can equip or clear an item just by writing the key. Consume acts on
 * the current value and clears it for every item except Revival scroll, which instead pauses the
 * game and shows the scroll message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConsumableButton : MonoBehaviour
{
	public AudioClip potionClip;
	Player player;
	Globals globals;
	Image image;
	string lastEquippedConsumable = "";
	GameObject scrollMessage;
	AudioManager audioManager;
	MainScript mainScript;

	void Awake()
    {
		player = Globals.GetPlayerObject().GetComponent<Player>();
		globals = FindObjectOfType<Globals>();
		image = transform.Find("Image").gameObject.GetComponent<Image>();
		scrollMessage = GameObject.Find("Revival scroll message");
		audioManager = FindObjectOfType<AudioManager>();
		mainScript = FindObjectOfType<MainScript>();
	}

	// Update is called once per frame
	void Update()
    {
		string equippedConsumable = PlayerPrefs.GetString("Equipped consumable");
		// If the new name matches no ShopItems entry, the image keeps its previous sprite and
		// color.
		if (lastEquippedConsumable != equippedConsumable)
        {
			lastEquippedConsumable = equippedConsumable;

			if (equippedConsumable == "")
            {
				// An empty value hides the icon by making it fully transparent.
				image.color = new Color(0, 0, 0, 0);
			} else
            {
				List<ShopItems.ShopItem> items = GetComponent<ShopItems>().GetItems();
				foreach (var item in items)
				{
					if (equippedConsumable == item.Name)
					{
						image.color = new Color(1, 1, 1, 1);
						// The sprite path is Images/Shop/Shop followed by the item name, for
						// example Images/Shop/Shop Stopwatch.
						image.sprite = Resources.Load<Sprite>("Images/Shop/" + "Shop " + equippedConsumable);
					}
				}
			}
		}
    }

	public void Consume()
    {
		// Consume is ignored while the death sequence runs, so nothing is used up then.
		if (mainScript.IsDeathSequenceEngaged())
			return;
		
		string equippedConsumable = PlayerPrefs.GetString("Equipped consumable");
		if (equippedConsumable == "Small tonic")
        {
			// Two AddHealth calls; how much each one restores is decided by PlayerHealth.
			player.GetComponent<PlayerHealth>().AddHealth();
			player.GetComponent<PlayerHealth>().AddHealth();
			player.ShowHealedAnimation();
			audioManager.PlayPositionIndependentClip(potionClip);
			PlayerPrefs.SetString("Equipped consumable", "");
		}
		if (equippedConsumable == "Large tonic")
		{
			player.GetComponent<PlayerHealth>().SetHealth(player.GetComponent<PlayerHealth>().maxHealth);

			// Only the shields that have been bought are restored.
			if (PlayerPrefs.GetInt("Bought Shield 1") == 1)
				PlayerPrefs.SetInt("Shield 1", 1);
			if (PlayerPrefs.GetInt("Bought Shield 2") == 1)
				PlayerPrefs.SetInt("Shield 2", 1);
			if (PlayerPrefs.GetInt("Bought Shield 3") == 1)
				PlayerPrefs.SetInt("Shield 3", 1);

			player.ShowHealedAnimation();
			audioManager.PlayPositionIndependentClip(potionClip);
			PlayerPrefs.SetString("Equipped consumable", "");
		}
		if (equippedConsumable == "Stopwatch")
		{
			globals.ExecuteStopwatch();
			PlayerPrefs.SetString("Equipped consumable", "");
		}
		if (equippedConsumable == "Firestorm")
		{
			globals.ExecuteFirestorm();
			PlayerPrefs.SetString("Equipped consumable", "");
		}

		// The scroll stays equipped here; ConfirmRevivalScroll.UseRevivalScroll clears it if the
		// player accepts.
		if (equippedConsumable == "Revival scroll")
        {
			FindObjectOfType<MainScript>().Pause();
			scrollMessage.SetActive(true);
		}
	}

}
