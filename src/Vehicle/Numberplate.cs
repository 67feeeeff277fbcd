/*
 * Number plate part that takes its text at Init from the car's Stats part, trimmed of quote marks
 * and cut to 11 characters, and writes it to the TextMesh on a child named logo.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Numberplate:VComp
	{
		private string logoText = string.Empty;

        public string LogoText
		{
			get
			{
				return this.logoText;
			}
			set
			{
				string plate = value;
				// Keeps only the first 11 characters; shorter values pass through unchanged.
				if (plate.Length > 11)
				{
					plate = plate.Substring(0, 11);
				}
				this.logoText = plate;
			}
		}

		public override void Init()
		{
			base.Init();
			Stats stats = (Stats)base.car.Get("Stats", "Root");
			if (stats != null)
			{
				this.LogoText = stats.NumberPlate.Trim('"');
			}
			Transform logo = VFactory.FindChild(base.transform, "logo");
			if (logo != null)
			{
				TextMesh textMesh = logo.GetComponent<TextMesh>();
				if (textMesh != null)
				{
					textMesh.text = this.LogoText;
				}
			}
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				// Any exception from the base SetProp is swallowed.
				base.SetProp(newProp);
			}
			catch (System.Exception)
			{
			}
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			return prop;
		}
	}
}
