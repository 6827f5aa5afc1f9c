// The game protocol: GamePB event contracts.
using ProtoBuf;

namespace GamePB
{
    [ProtoContract]
    public class spin
    {
    }
}
