/*
 * A concrete flow that also counts frames and records the earliest and latest packet timestamps,
 * leaving the other statistics to the base class. Start and end begin at opposite sentinel
 * extremes so the first packet sets both, and their getters throw until that happens.
 */
using System;

namespace FlowUtils
{
    [Serializable]
    public sealed class BasicFlow : AbstractFlow, IFlow
    {
        public BasicFlow(FiveTuple fiveTuple) : base(fiveTuple)
        {
            FramesCount = 0;
            // MaxValue and MinValue let the first timestamp win both comparisons in AddPacket.
            FlowStart = DateTime.MaxValue;
            FlowEnd = DateTime.MinValue;
        }

        private BasicFlow()
        {

        }
        public override DateTime GetEndTime()
        {
            // The sentinel is still in place, which means no packet has been added.
            if (FlowEnd == DateTime.MinValue)
            {
                throw new NullReferenceException();
            }
            return FlowEnd;
        }
        public override DateTime GetStartTime()
        {
            if (FlowStart == DateTime.MaxValue)
            {
                throw new NullReferenceException();
            }
            return FlowStart;
        }

        public DateTime FlowStart { get; set; }

        public DateTime FlowEnd { get; set; }

        public long FramesCount { get; set; }

        public override long GetFrameCount()
        {
            return FramesCount;
        }

        public override void Refresh()
        {
        }

        public void AddPacket(IEndPointSource packet)
        {
            // Packets from other flows are ignored silently, so the base class's five-tuple check
            // never throws from here.
            if (packet.GetFiveTuple().Equals(FiveTuple))
            {
                ++FramesCount;
                UpdateFromPacket(packet);
                // Start and end can only widen, so a packet that arrives out of timestamp order
                // still gets counted correctly.
                if (packet.GetTimestamp() < FlowStart)
                {
                    FlowStart = packet.GetTimestamp();
                }
                if (packet.GetTimestamp() > FlowEnd)
                {
                    FlowEnd = packet.GetTimestamp();
                }
            }
        }

        protected override void OnStateChanged(FlowState previousState)
        {
        }
    }
}
