/*
 * Fills a rank-progress card each time it is enabled. It shows the player's race, mechanic and
 * dealer points from Profile, and the point thresholds for the next rank, which it picks from GM
 * by the current skill. It then fills a grid of boss rows cloned from a template, using the
 * template's size as the grid spacing. Each boss the GM player has not beaten is shown at half
 * alpha, and a checkmark shows only for beaten bosses. It ends with the beaten and total boss
 * counts. ClickedOutside asks GM to remove the card by name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class ProgressCard : MonoBehaviour
    {
        public RectTransform template;
        public RectTransform place;
        public Text currentRacePoints;
        public Text currentMechanicPoints;
        public Text nextRankValue;

        public Text requiredRacePoints;
        public Text requiredMechanicPoints;
        public Text requirements;

        public Text numberOfBeatenBosses;
        public Text numberOfBosses;

        public Text currentDealerPoints;
        /// <summary>
        /// Rows per column before the grid wraps into the next column; this must be above zero
        /// because it is an integer divisor in the layout.
        /// </summary>
        public int numberOfRows;
        /// <summary>
        /// Spacing taken from the template in OnEnable; the vertical offset is negated so that each
        /// later row sits lower in anchored coordinates.
        /// </summary>
        float offsetX = 0f;
        float offsetY = 0f;

        void OnEnable()
        {
            if (template != null)
            {
                offsetX = template.rect.width;
                offsetY = -template.rect.height;
            }

            UpdateCard();
        }

        void UpdateCard()
        {
            // The dealer field is tested through Unity's implicit Object-to-bool conversion, which
            // is also false for a destroyed component.
            if (currentMechanicPoints != null && currentRacePoints != null && currentDealerPoints)
            {
                currentRacePoints.text = I18n.Number(Profile.Instance.racepoints, false);
                currentMechanicPoints.text = I18n.Number(Profile.Instance.mechanicpoints, false);
                currentDealerPoints.text = I18n.Number(Profile.Instance.dealerpoints, false);
            }

            int beatenBosses = 0;

            if(template != null && place != null)
            {
                if (requiredMechanicPoints != null && requiredRacePoints != null && requirements != null && nextRankValue != null)
                {
                    // Each skill shows the thresholds of the rank above it, and REVHEAD shows
                    // dashes; any other enum value leaves these texts as they were.
                    switch (Profile.Instance.skill)
                    {
                        case Driver.Skills.NOVICE:
                            {
                                requiredMechanicPoints.text = I18n.Number(GM.Instance.mechanicPointsAmateur, false);
                                requiredRacePoints.text = I18n.Number(GM.Instance.racingPointsAmateur, false);
                                requirements.text = I18n.Instance.Get("common.rank_requirements.amateur");
                                nextRankValue.text = I18n.Instance.Get("common.playerinfo.amateur");
                                break;
                            }
                        case Driver.Skills.AMATEUR:
                            {
                                requiredMechanicPoints.text = I18n.Number(GM.Instance.mechanicPointsPro, false);
                                requiredRacePoints.text = I18n.Number(GM.Instance.racingPointsPro, false);
                                requirements.text = I18n.Instance.Get("common.rank_requirements.pro");
                                nextRankValue.text = I18n.Instance.Get("common.playerinfo.pro");
                                break;
                            }
                        case Driver.Skills.PRO:
                            {
                                requiredMechanicPoints.text = I18n.Number(GM.Instance.mechanicPointsRevhead, false);
                                requiredRacePoints.text = I18n.Number(GM.Instance.racingPointsRevhead, false);
                                requirements.text = I18n.Instance.Get("common.rank_requirements.revhead");
                                nextRankValue.text = I18n.Instance.Get("common.playerinfo.revhead");
                                break;
                            }
                        case Driver.Skills.REVHEAD:
                            {
                                requiredMechanicPoints.text = "--";
                                requiredRacePoints.text = "--";
                                requirements.text = I18n.Instance.Get("common.rank_requirements.already_revhead");
                                nextRankValue.text = "--";
                                break;
                            }
                    }
                }
                int i = 0;
                foreach (string dName in GM.Instance.bosses)
                {
                    // The clone is activated before its children are searched, because
                    // GetComponentsInChildren skips inactive objects by default.
                    RectTransform row = Instantiate(template);
                    row.gameObject.SetActive(true);
                    string driverName = I18n.Instance.Get(string.Format("drivers.{0}.name", dName));
                    Sprite photo = Resources.Load<Sprite>("RevheadPhotos/photo_revhead_" + dName);
                    row.SetParent(place, false);
                    // Rows fill column by column: with numberOfRows 4 and i 5, Y is 1, so posX is
                    // one template width and posY is (5 - 4) * offsetY, one row down.
                    int Y = i / numberOfRows;
                    bool visited = GM.Instance.Player.IsBeatenUp(dName);
                    beatenBosses += visited ? 1 : 0;

                    float posX = Y * offsetX;
                    float posY = (i - numberOfRows * Y) * offsetY;
                    row.anchoredPosition = new Vector2(posX, posY);

                    Text[] ts = row.GetComponentsInChildren<Text>();
                    foreach (Text t in ts)
                    {
                        if (t.name == "Name")
                        {
                            t.text = driverName;
                            // Only the alpha changes, so the label keeps its own RGB: 1 for a
                            // beaten boss, 0.5 otherwise.
                            t.color = new Color(t.color.r, t.color.g, t.color.b, visited ? 1f : 0.5f);
                        }
                    }
                    Image[] images = row.GetComponentsInChildren<Image>();
                    foreach (Image i2 in images)
                    {
                        if (i2.name == "Photo")
                        {
                            i2.sprite = photo;
                            i2.color = visited ? Color.white : new Color(1f, 1f, 1f, 0.5f);
                        }
                        else if (i2.name == "Checkmark")
                        {
                            // The Checkmark object's active state follows whether this boss is
                            // beaten.
                            i2.gameObject.SetActive(visited);
                        }
                    }
                    ++i;
                }
            }
            // When template or place is missing, no rows are counted, so the card reads zero
            // beaten out of the full boss count.
            if (numberOfBeatenBosses != null && numberOfBosses != null)
            {
                numberOfBeatenBosses.text = I18n.Number(beatenBosses, false);
                numberOfBosses.text = I18n.Number(GM.Instance.bosses.Length, false);
            }
        }

        public void ClickedOutside()
        {
            GM.Instance.DestroyUI("ProgressCard");
        }
    }
}
