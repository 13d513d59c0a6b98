using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;
using meldenex.resources;

namespace meldenex.ui.components
{
    /// <summary>
    /// One row of the create panel: a resource (an extractor for a raw material, else a factory)
    /// with its build cost; the button is live only while cash covers the cost.
    /// </summary>
    public class UICreateBuildingType : UIResourceType
    {
        public delegate void ResourceSelected(ResourceType type);

        public double baseCost;

        public TextMeshProUGUI cost;

        public new void Setup(ResourceType type)
        {
            base.Setup(type);
            GameControl game = GameControl.game;
            Resource resource = game.map.mapValues.techValues.resources[type];
            if (game.map.mapValues.rawMaterials.Contains(type))
            {
                int extractors = 0;
                for (int i = game.map.extractorsBuildings.Count - 1; i >= 0; --i)
                {
                    if (game.map.extractorsBuildings[i].resource.type == type) extractors++;
                }
                baseCost = game.values.GetExtractorBaseCost(resource.baseCost, extractors + 1);
            }
            else
            {
                baseCost = resource.baseCost;
            }
            cost.text = Formater.FormatNumber(baseCost, true);
        }

        public void TickUpdate(double money)
        {
            button.interactable = money >= baseCost;
        }
    }
}
