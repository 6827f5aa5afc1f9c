// The game protocol: GameDTO event contracts.
using ProtoBuf;

namespace GameDTO
{
    [ProtoContract]
    public class GameSparkEvent
    {
        [ProtoContract]
        public class ProdCheatCheck
        {
        }
    }
}
