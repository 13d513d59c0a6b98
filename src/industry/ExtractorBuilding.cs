/*
 * Extracts a resource from its tile each tick, scales the output through its Management, and then
 * stores it, sells it or sends stock to linked buildings. TickUpdate drives the cycle. Produce
 * depletes the tile and adds to 'produced', the mode chooses between Storage and sales, and
 * HandleDirectTransfers sends stored units to each registered target. Once the tile is depleted,
 * production stops but stored units keep going out.
 */
using UnityEngine;
using meldenex.industry.buildings;
using meldenex.control;
using meldenex.resources;
using meldenex.data.location;
using meldenex.data;
using meldenex.assets;
using System;
using System.Collections.Generic;

namespace meldenex.industry
{
    public class ExtractorBuilding : Building
	{
		public Resource resource;

        public Storage storage;
        public Management management;

        public long produced;
        public long lastTickProduced;

        public bool reverseDirect;
        public bool depleted;

		/// <summary>
		/// Targets for direct transfers. directs holds the list's count, and the add and remove
		/// methods keep the two in step.
		/// </summary>
		List<Building> directTransfer;
		int directs;

		bool inScreen;

        public ExtractorBuilding(Tile tile, Resource resource) : base(tile)
        {
            this.resource = resource;

            // A tile that is already depleted when the building is created gives it the red
            // warning from the start.
            depleted = tile.resource.depleted;
            if (depleted) { SetWarning(WarningType.Red); }

            storage = new Storage(resource.type);

            management = new Management(this, resource);
            directTransfer = new List<Building>();
            directs = 0;
            reverseDirect = false;

            string tmpName = resource.type.ToString();
            // The name is the resource type name cut to at most 7 characters, followed by the
            // building id.
            if (tmpName.Length > 7) { tmpName = tmpName.Substring(0, 7); }
            name = tmpName + id;

            type = BuildingType.Extractor;
        }

		public virtual void Produce()
		{
            if (depleted) { return; }
            if (mode == BuildingMode.Off) { return; }
            
            // Tile deposits drop by this raw amount, before any boost is applied.
            int producedAmount = resource.baseProduction * level;

            depleted = tile.resource.DepleteResource(producedAmount);
            if (depleted) { SetWarning(WarningType.Red); }

            // Example: baseProduction 2 at level 5 depletes 10. A productionBoost of 1.5 makes 15,
            // a boost multiplier of 2 makes 30 and a map boost of 1 leaves 30. The multiplier is
            // cast to int, so any fraction of it is dropped.
            produced += (long)(management.CalculateProduction(producedAmount) * (int)GameControl.game.gameData.boostMultiplier * (float)tile.area.map.boost);
		}
        
		public override ResourceType GetProductionType()
		{
			return resource.type;
		}

		public void AddDirectCargo(Building targetBuilding)
		{
			if (!directTransfer.Contains(targetBuilding))
			{
				directTransfer.Add(targetBuilding);
				directs++;
			}
		}

		public void RemoveDirectCargo(Building targetBuilding)
		{
			if (directTransfer.Contains(targetBuilding))
			{
				directTransfer.Remove(targetBuilding);
				directs--;
			}
		}

        public void SellAllStorage()
        {
            long amount = storage.stored;
            storage.RemoveAmount(amount);
            management.SellProduct(amount);
        }

		public override void TickUpdate()
		{
            // A depleted extractor still empties its storage into its targets, but reports nothing
            // produced.
            if (depleted)
            {
                if (storage.stored > 0)
                {
                    HandleDirectTransfers();
                }
                lastTickProduced = produced = 0;
                return;
            }

            Produce();

			if (produced > 0)
			{
				switch (mode)
				{
					case BuildingMode.Store:
						// When storage is full, the whole tick's output is sold.
						if (storage.isFull)
						{
							management.SellProduct(produced);
						}
						else
						{
							// Overflow is worked out before StoreAmount, which stops at the limit
							// and drops the rest. Example: limit 100, stored 90, produced 30 gives
							// overflow 20; storage ends at 100 and 20 is sold.
							long overflow = storage.unlimited ? 0 : storage.stored + produced - storage.limit;
							storage.StoreAmount(produced);
							if (overflow > 0) { management.SellProduct(overflow); }
						}
						break;
					case BuildingMode.Sell:
						management.SellProduct(produced);
						break;
				}
                lastTickProduced = produced;
                produced = 0;
			}
			else
			{
                lastTickProduced = 0;
            }

			// Screen visibility is only sampled on ticks where the tile is not depleted; the
			// depleted path uses the last sampled value.
			inScreen = GameControl.game.InScreen(tile.coords);

			HandleDirectTransfers();
		}

		void HandleDirectTransfers()
		{
            int i;
			// The loop direction flips on every call, so the first target served alternates
			// between ticks when stock runs short.
			if (reverseDirect)
			{
				for (i = 0; i < directs; ++i)
				{
					SendDirectTransfer(directTransfer[i]);
				}
				reverseDirect = false;
			}
			else
			{
				for (i = directs - 1; i >= 0; --i)
				{
					SendDirectTransfer(directTransfer[i]);
				}
				reverseDirect = true;
			}
		}

		void SendDirectTransfer(Building target)
		{
            // Targets in Off mode receive nothing.
            if (target.mode == BuildingMode.Off) { return; }
           
            long sendAmount = 0;

			switch (target.type)
			{
				case BuildingType.Metropolis:
					Metropolis destination = target as Metropolis;
					// A metropolis target takes at most the quantity of its first ingredient.
					sendAmount = Math.Min(storage.stored, destination.factoryResource.ingredient1.quantity);
					break;
				case BuildingType.Fabricator:
                    Fabricator fabricator = target as Fabricator;
                    // When the sender is itself a metropolis, its engineers cap the amount instead
                    // of its storage.
                    if (type == BuildingType.Metropolis)
                    {
                        Metropolis metro = this as Metropolis;
                        sendAmount = Math.Min(metro.engineers, fabricator.CraftingRequiredAmount(ResourceType.Engineer));
                    }
                    else
                    {
                        sendAmount = Math.Min(storage.stored, fabricator.CraftingRequiredAmount(resource.type));
                    }

					break;
				case BuildingType.LaunchPad:
					sendAmount = storage.stored;
					break;
				default:
                    // Any other target type is treated as a FactoryBuilding with a storage for
                    // this resource type.
                    Storage productStorage = (target as FactoryBuilding).factoryStorages[resource.type];

                    if (productStorage == null) { break; }
                    if (productStorage.isFull) { break; }

                    sendAmount = Math.Min(storage.stored, (long)(target.CraftingRequiredAmount(resource.type) * 1.5f)); //To prevent end next to smallest amount repeatedly
                    long realSendAmount = productStorage.stored + sendAmount;

                    // Example: a required amount of 40 allows up to 60. With 100 stored that is
                    // 60, and a product storage holding 80 of 120 cuts it to 40.
                    if (realSendAmount > productStorage.limit)
                    {
                        sendAmount = productStorage.limit - productStorage.stored;
                    }
                    break;
			}

            // The cargo animation is only requested when the extractor is on screen; the transfer
            // happens either way.
            if (sendAmount > 0)
            {
                storage.RemoveAmount(sendAmount);
                target.AddResource(resource.type, sendAmount);

                if (inScreen)
                {
                    GameControl.game.AddDirectMovingCargo(this, target, resource.type, sendAmount);
                }
            }
        }

        public override void UpdateValues()
        {
            // updateCost is the bulk price of the next purchase, for the buy amount GameControl
            // gives at this level.
            int buyAmount = GameControl.game.GetBuyAmount(level);
            updateCost = Values.CalculateValueBulk(resource.baseCost, resource.baseCostMultiplier, buyAmount, level);

            storage.UpdateValues();
            management.SetLevel(level);
        }

        #region Serialization

        public override Dictionary<string, object> Serialize()
        {
            // Storage is nested under Fields.Storage. On load it is restored after
            // base.Deserialize has already run UpdateValues.
            Dictionary<string, object> data = base.Serialize();

            data.Add(Fields.Storage, storage.Serialize());
            return data;
        }

        public override void Deserialize(Dictionary<string, object> data)
        {
            base.Deserialize(data);

            object tmp = null;
            if (data.TryGetValue(Fields.Storage, out tmp))
            {
                storage.Deserialize(tmp as Dictionary<string, object>);
            }
        }

        #endregion
    }
}
