using System.Collections.Generic;

namespace ObreVel.Core
{
    /// <summary>
    /// Keeps one PlayerStruct per device, made the first time the device is asked for.
    /// </summary>
    public class PlayersManager
    {
        private readonly Dictionary<IxdarelXAML, PlayerStruct> _players = new Dictionary<IxdarelXAML, PlayerStruct>();

        public PlayerStruct GetPlayerStruct(IxdarelXAML ixdarel)
        {
            PlayerStruct player;
            if (!_players.TryGetValue(ixdarel, out player))
            {
                player = new PlayerStruct(ixdarel);
                _players.Add(ixdarel, player);
            }
            return player;
        }

        public void DisposePlayers()
        {
            foreach (PlayerStruct player in _players.Values)
                player.Dispose();

            _players.Clear();
        }
    }
}
