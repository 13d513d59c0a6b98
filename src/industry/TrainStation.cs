/*
 * Adds to a piece of track the list of trains whose route begins here; Train.SetPath adds and
 * removes itself. UpdateValues hands the station to the map rather than using the track behaviour.
 */
using System.Collections.Generic;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry.transport;

namespace meldenex.industry
{
    /// <summary>
    /// Track that trains stop on; it knows the trains whose route starts here.
    /// </summary>
    public class TrainStation : TrainTracks
    {
        public List<Train> trains;

        public TrainStation(Tile tile) : base(tile)
        {
            trains = new List<Train>();
            name = "Station" + id;
            type = BuildingType.Station;
        }

        public void AddTrain(Train train)
        {
            // The Contains check keeps each train listed only once.
            if (!trains.Contains(train)) { trains.Add(train); }
        }

        public void RemoveTrain(Train train)
        {
            trains.Remove(train);
        }

        public override void UpdateValues()
        {
            tile.area.map.UpdateTrainValues(this);
        }
    }
}
