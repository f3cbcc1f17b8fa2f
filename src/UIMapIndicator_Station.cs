/*
 * Marks a station on the map with its name, logo colours, building count and a territory ring
 * whose size follows that count. SetSource sets the static parts and calls UpdateSize, and
 * FixedUpdate calls UpdateSize again every physics step so the count and ring keep up.
 * PopulateInfoPanel fills a city panel from the station's stats and from the local player's
 * faction standing and per-category reputation.
 */
using UnityEngine;

public class UIMapIndicator_Station : UIMapIndicator
{
    #region Fields
    public UILabel Label;
    public UISprite SizeBackground;
    public UILabel SizeLabel;
    public UISprite LogoBackground;
    public UISprite LogoIcon;
    public UISprite TerritoryIndicator;
    #endregion

    #region Functions
    /*/ Unity Functions /*/
    public override void SetSource(GameObject source)
    {
        // The base class must run first, because UpdateSize reads the Source it sets.
        base.SetSource(source);

        if(source != null)
        {
            SSManagerComponent station = source.GetComponent<SSManagerComponent>();
            if(station != null)
            {
                Label.text = station.StationName;

                if(station.Logo != null)
                {
                    LogoBackground.color = station.Logo.Background.color;
                    LogoIcon.spriteName = station.Logo.Icon.spriteName;
                    LogoIcon.color = station.Logo.Icon.color;
                    // The icon colour is reused for the size badge and the territory ring, so all
                    // the station's markers share one colour.
                    SizeBackground.color = station.Logo.Icon.color;
                    TerritoryIndicator.color = station.Logo.Icon.color;
                }
                
                UpdateSize();
            }
        }
    }
    private void FixedUpdate()
    {
        // Keeps the count and ring current while the station grows or shrinks.
        UpdateSize();
    }
    private void UpdateSize()
    {
        GameObject station = Source.GetObject();
        if(station != null)
        {
            SSManagerComponent cityComponent = station.GetComponent<SSManagerComponent>();
            if(cityComponent != null)
            {
                // N0 adds group separators and no decimals, so 1234 shows as "1,234" with a comma
                // separator.
                SizeLabel.text = cityComponent.Stats.NumberOfBuildings.ToString("N0");

                UIScreen_Map mapScreen = UIService.Instance.GetScreen<UIScreen_Map>();

                Vector3 stationPosition = mapScreen.WorldToMapPosition(station.transform.position);
                // The territory radius is 60 world units per building, measured along world +X and
                // converted to map space. Ten buildings give 600 world units.
                Vector3 cityUpper = mapScreen.WorldToMapPosition(station.transform.position + new Vector3(1, 0, 0) * (float)cityComponent.Stats.NumberOfBuildings * 60);

                // The converted radius is doubled to get the ring's diameter.
                float mapSize = (stationPosition - cityUpper).magnitude * 2;
                TerritoryIndicator.SetDimensions((int)mapSize, (int)mapSize);
            }
        }
    }
    /*/ Public Interface /*/
    public override void PopulateInfoPanel(UIInfoPanel panel)
    {
        GameObject station = Source.GetObject();
        if(station != null)
        {
            SSManagerComponent stationComponent = station.GetComponent<SSManagerComponent>();
            if(stationComponent != null)
            {
                // Panels of any other type are left unchanged.
                UIInfoPanel_City stationPanel = panel as UIInfoPanel_City;
                if(stationPanel != null)
                {
                    if(stationComponent.Logo != null)
                    {
                        stationPanel.IconBackground.color = stationComponent.Logo.Background.color;
                        stationPanel.Icon.spriteName = stationComponent.Logo.Icon.spriteName;
                        stationPanel.Icon.color = stationComponent.Logo.Icon.color;
                    }
                    stationPanel.Title.text = stationComponent.StationName.ToUpper();

                    // Ship repair is always listed. A commodity market is added when the station
                    // has at least one market, and a ship vendor when it has a corporate office.
                    string serviceText = "Ship repair";
                    if(stationComponent.Stats.MarketCount > 0)
                        serviceText += ", commodity market";
                    if(stationComponent.Stats.CorporateOfficeCount > 0)
                        serviceText += ", ship vendor";
                    stationPanel.ServicesList.text = serviceText;
                    stationPanel.Size.text = stationComponent.Stats.NumberOfBuildings.ToString("N0");
                    // Relationship and reputation appear only when a local player exists and is
                    // controlling something.
                    if(PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
                    {
                        FactionComponent factionComponent = stationComponent.GetComponent<FactionComponent>();
                        if(factionComponent != null)
                        {
                            // The raw value is shown in brackets after the relationship name, for
                            // example "Hostile (-40)".
                            float value = FactionService.Instance.GetRelationshipValue(PlayerService.Instance.LocalPlayer.FactionID, factionComponent.FactionID);
                            EFactionRelationship factionRelationship = FactionService.Instance.GetRelationship(PlayerService.Instance.LocalPlayer.FactionID,
                                                                                                               factionComponent.FactionID);
                            // A relationship outside these three cases leaves the Relationship
                            // label as it was.
                            switch(factionRelationship)
                            {
                                case EFactionRelationship.Friendly:
                                    stationPanel.Relationship.text = "Friendly (" + value + ")";
                                    stationPanel.Relationship.color = Color.green;
                                    break;
                                case EFactionRelationship.Hostile:
                                    stationPanel.Relationship.text = "Hostile (" + value + ")";
                                    stationPanel.Relationship.color = Color.red;
                                    break;
                                case EFactionRelationship.Neutral:
                                    stationPanel.Relationship.text = "Neutral (" + value + ")";
                                    stationPanel.Relationship.color = Color.yellow;
                                    break;
                            }
                        }

                        CityPlayerRelationship cityPlayerRelationship = stationComponent.GetPlayerRelationship(PlayerService.Instance.LocalPlayer);
                        if(cityPlayerRelationship != null)
                        {
                            // Reputation categories are matched by index with
                            // CategoryDisplayStrings. Categories at zero are skipped, positive
                            // ones are green and negative ones red.
                            for(int i = 0; i < cityPlayerRelationship.CategoryReputations.Length; i++)
                            {
                                if(cityPlayerRelationship.CategoryReputations[i] != 0)
                                {
                                    stationPanel.AddStat(CityPlayerRelationship.CategoryDisplayStrings[i] + " (" +
                                                         cityPlayerRelationship.CategoryReputations[i] + ")",
                                                         cityPlayerRelationship.CategoryReputations[i] > 0 ? Color.green : Color.red);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion
}
