/*
 * Shows one reward from an opened chest: either a card, using a card detail window loaded from
 * Resources and reused, or a currency amount with one of four icons. Callers fill it with SetCard
 * or a currency setter, then call PopIn to show it and PopOut to hide it. _activated and
 * _poppingOut stop repeated calls from restarting the animations. Update deactivates the object
 * once the pop-out animation reports it has finished, and OnDisable resets the flags, raises
 * OnDisabled and destroys the particle object. For cards, PopIn also starts a coroutine that fills
 * the card's progress bar from its count before the reward up to the current count.
 */
using UnityEngine;
using System.Collections;

public class ChestOpeningCard : MonoBehaviour
{
	/// <summary>
	/// Created on the first SetCard and kept afterwards; the currency setters only hide it.
	/// </summary>
	private GameObject _cardObject;
	private CardUIBase _cardUIBase;
	private UILabel _cardName;
	[Header("Currency")]
	public GameObject _currencyObject;
	public UILabel _amount;
	public UILabel _title;
	public GameObject _medalIcon;
	public GameObject _titaniumIcon;
	public GameObject _plasmaIcon;
	public GameObject _coldfusionIcon;
	public GameObject _upgradeReady;
	
	private bool _firstRun = true;
	public ChestOpenAnimation _chestAnimation;

	private bool _activated = false;
	private bool _poppingIn = false;
	private bool _poppingOut = false;

	private CardBase _cardBase;

	/// <summary>
	/// Particle object created by SetCard and destroyed in OnDisable, so the next SetCard after a
	/// disable makes a new one.
	/// </summary>
	private GameObject cardFxObj;


	public event System.Action OnDisabled;


	// Update is called once per frame
		void Update ()
		{
				// Hides the object only after PopOut was accepted and the animation is done;
				// deactivation fires OnDisable, which clears these flags.
				if (_poppingOut && _activated && _chestAnimation.PopOutFinished () == true) {
						NGUITools.SetActive (gameObject, false);
				}
				if (_poppingIn)
						_poppingIn = false;	
		}

		void OnDisable ()
		{
				// Clearing _activated is what lets the next PopIn run again.
				_activated = false;
				_poppingOut = false;
		
				if (OnDisabled != null)
						OnDisabled ();
		
				if (cardFxObj != null) {
						Destroy (cardFxObj);
						cardFxObj = null;
				}
		}


		public void PopIn ()
		{
				// Repeated PopIn calls do nothing until the object has been disabled.
				if (!_activated) {
						NGUITools.SetActive (gameObject, true);
						_chestAnimation.PopIn ();
						_upgradeReady.SetActive (false);
		
						// The progress animation runs only when the card window exists and is
						// shown, meaning SetCard, not a currency setter, was the last setter
						// called, so SetCard must come before PopIn.
						if (_cardObject != null && _cardObject.activeSelf) {
								StartCoroutine (ProgressBarAnimation ());
						}
		
						_activated = true;
		
		
						_firstRun = false;
						_poppingIn = true;
		
						AudioManager.sharedInstance.PlaySound ("general_close", true);
				}

		}

		public void PopOut ()
		{
				// Acts only after a PopIn, and only once per shown cycle.
				if (_activated && !_poppingOut) {
						_poppingOut = true;
						_chestAnimation.PopOut ();
				}
		}

		public void SetCard (CardBase card)
		{
				_cardBase = card;
		
				// The window is built once; the later steps run on every call.
				if (_cardObject == null) {
						_cardObject = (GameObject)GameObject.Instantiate (Resources.Load ("GUI/Panels/Cards/CardDetailsWindow"));
						_cardObject.transform.SetParent (transform);
						_cardObject.transform.ResetLocal ();
						_cardObject.transform.localScale = new Vector3 (0.9f, 0.9f, 1);
						_cardObject.transform.localPosition = new Vector3 (0, 40, 0);
			
						GameObjectUtils.FindChild (_cardObject, "Alpha").SetActive (false);
						GameObjectUtils.FindChild (_cardObject, "BGPanel").SetActive (false);
				}
				_cardObject.SetActive (true);
				_currencyObject.SetActive (false);
		
				if (cardFxObj == null) {
						cardFxObj = GameObject.Instantiate (Resources.Load ("Particles/GUI/card_fx")) as GameObject;
				}

				CardDetailsPanel card_details_panel = _cardObject.GetComponent<CardDetailsPanel> ();
				card_details_panel.Init (card.Name);
				card_details_panel.VisibleCardFx ();
				// The embedded window gets no close or upgrade button.
				card_details_panel.closeButton.enabled = false;
				_cardUIBase = card_details_panel.CardBase;
				_cardUIBase.ShowHealthPanel (false);
				NGUITools.SetActive (card_details_panel._upgradeButton.gameObject, false);
				_cardUIBase.SetMultplier (true);
				_cardUIBase.SetMutiplierNumber (_cardBase.Amount);
		
				// Rarities at or above LEGENDARY get the extra effect.
				if (card.Rarity >= eCardRarity.LEGENDARY)
						card_details_panel.AddLegendaryFx (0.4f);
		}

		/// <summary>
		/// Each currency setter shows the currency panel with the amount, a localized title and
		/// exactly one of the four icons.
		/// </summary>
		public void SetMedal (int amount)
		{
				if (_cardObject) {
						_cardObject.SetActive (false);
				}
				_currencyObject.SetActive (true);
				_amount.text = amount.ToString ();
				_title.text = Language.Get ("MEDALS", "Text");
		
				_medalIcon.SetActive (true);
				_titaniumIcon.SetActive (false);
				_plasmaIcon.SetActive (false);
				_coldfusionIcon.SetActive (false);
		}

		public void SetTitanium (int amount)
		{
				if (_cardObject) {
						_cardObject.SetActive (false);
				}
				_currencyObject.SetActive (true);
				_amount.text = amount.ToString ();
				_title.text = Language.Get ("TITANIUM", "Text");
		
				_medalIcon.SetActive (false);
				_titaniumIcon.SetActive (true);
				_plasmaIcon.SetActive (false);
				_coldfusionIcon.SetActive (false);
		}

		public void SetPlasma (int amount)
		{
				if (_cardObject) {
						_cardObject.SetActive (false);
				}
				_currencyObject.SetActive (true);
				_amount.text = amount.ToString ();
				_title.text = Language.Get ("PLASMA", "Text");
		
				_medalIcon.SetActive (false);
				_titaniumIcon.SetActive (false);
				_plasmaIcon.SetActive (true);
				_coldfusionIcon.SetActive (false);
		}

		public void SetColdfusion (int amount)
		{
				if (_cardObject) {
						_cardObject.SetActive (false);
				}
				_currencyObject.SetActive (true);
				_amount.text = amount.ToString ();
				_title.text = Language.Get ("COLDFUSION", "Text");
		
				_medalIcon.SetActive (false);
				_titaniumIcon.SetActive (false);
				_plasmaIcon.SetActive (false);
				_coldfusionIcon.SetActive (true);
		}

		IEnumerator ProgressBarAnimation ()
		{
				//wait for card to pop in
				yield return new WaitForSeconds (_chestAnimation.popInDuration);
		
				// Start value is the current owned count minus this reward: owning 30 after a
				// reward of 12 starts the bar at 18.
				float beginAmount = CardManager.GetPlayerCardAmount (_cardBase.Name) - _cardBase.Amount;
				int endAmount = CardManager.GetPlayerCardAmount (_cardBase.Name);
				int levelUpAmount = CardManager.GetNextLevelAmountRequirement (_cardBase.Name);
		
				_cardUIBase.SetProgress ((int)beginAmount, levelUpAmount);
		
				// Step per 0.02 s tick is Amount/100, at least 0.1. A reward of 12 steps 0.12 and
				// reaches its target in 100 ticks. A reward of 5 is raised to 0.1 and takes 50
				// ticks.
				float plusAmount = _cardBase.Amount / 100.0f;
				if (plusAmount < 0.1f)// make sure it can pass 0.999999 cap to 1
						plusAmount = 0.1f;
		
				while (beginAmount != endAmount) {
						yield return new WaitForSeconds (0.02f);
						beginAmount += plusAmount;
						// Clamping makes the float land exactly on endAmount so the equality loop
						// ends.
						if (beginAmount > endAmount) {
								beginAmount = endAmount;
						}
						_cardUIBase.SetProgress ((int)beginAmount, levelUpAmount, (float)beginAmount / (float)levelUpAmount);
				}
		
				// On reaching the level-up requirement, the upgrade label fades and scales in and
				// the bar flashes. The label is then hidden after the alpha tween's duration.
				if (beginAmount == endAmount && beginAmount >= levelUpAmount) {
						_upgradeReady.GetComponent<UILabel> ().alpha = 0.0f;
						_upgradeReady.transform.localScale = Vector3.zero;
						_upgradeReady.SetActive (true);
						TweenAlpha.Begin (_upgradeReady, 0.75f, 1.0f);
						TweenScale.Begin (_upgradeReady, 0.75f, Vector3.one * 1.5f);
						_cardUIBase.FlashProgressBar (0.6f);
						yield return new WaitForSeconds (_upgradeReady.GetComponent<TweenAlpha> ().duration);	
						_upgradeReady.SetActive (false);
				}
		}
}
