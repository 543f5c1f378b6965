/*
 * Lets the player buy something with a single currency. Init sets the currency and price, and
 * every frame Update enables the button and colors its labels according to whether the price is
 * affordable. A click removes the price and raises OnBuySuccessful.
 */
using System;
using DG.Tweening;
using Gameplay;
using Gameplay.Currencies;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class BuyButton : MonoBehaviour
	{
		public Graphic ButtonLabel;
		
		public CurrencyDisplay CurrencyDisplay;
		
		public ExposedButton Button;
		
		public Color NotAffordableColor;
		public Color AffordableColor;
		public Color HoverColor;

		public event Action OnBuySuccessful;

		private CurrencySetting _currency;
		private double _price;

		public void Init(CurrencySetting currency, double cost)
		{
			this._currency = currency;
			this._price = cost;
			this.CurrencyDisplay.Init(currency, cost);
		}

		public void Update()
		{

			if (Game.Instance.HasCurrency(this._currency, this._price))
			{
				this.Button.interactable = true;
				
				this.CurrencyDisplay.AmountLabel.color = this.AffordableColor;
				this.ButtonLabel.color = this.Button.IsHovered ? this.HoverColor : this.AffordableColor;
			}
			else
			{
				this.Button.interactable = false;
				this.CurrencyDisplay.AmountLabel.color = this.NotAffordableColor;
				this.ButtonLabel.color = this.NotAffordableColor;
			}

			// Currency is checked again right before it is removed.
			if (this.Button.Clicked() && Game.Instance.HasCurrency(this._currency, this._price))
			{
				Game.Instance.RemoveCurrency(this._currency, this._price);
				this.OnBuySuccessful?.Invoke();
			}	
		}

		/// <summary>
		/// Also refreshes the displayed amount. Button state and colors follow on the next Update.
		/// </summary>
		public void UpdateCost(double cost)
		{
			this._price = cost;
			this.CurrencyDisplay.Init(this._currency, this._price);
		}
	}
}
