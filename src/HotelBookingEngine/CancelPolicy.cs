using System;
using System.Collections.Generic;

namespace HotelBookingEngine
{
    /// <summary>
    /// Builds the penalties of the engine's cancellation policies
    /// </summary>
    public static class CancelPolicy
    {
        /// <summary>
        /// To date a supplier's penalty: it runs from the supplier's date less the agent's PrePaymentDeadline days, today at the earliest, to end
        /// </summary>
        public static void getCancelPolicyDeadLine(ref CancelPenaltyType penalty, AgentType agent, DateTime from, DateTime end, string traceId, string supplier, ref List<CancelPenaltyType> penalties)
        {
            DateTime start = from.AddDays(-agent.PrePaymentDeadline).Date;
            penalty.Start = start >= DateTime.Now.Date ? start : DateTime.Now.Date;
            penalty.End = end;
            penalties.Add(penalty);
        }

        /// <summary>
        /// To make a policy non-refundable: the whole amount from today to end
        /// </summary>
        public static void getDefaultCancelPolicy(ref CancelPenaltiesType policies, DateTime end)
        {
            CancelPenaltyType penalty = new CancelPenaltyType();
            penalty.Start = DateTime.Now.Date;
            penalty.End = end;
            penalty.AmountPercent = new AmountPercentType();
            penalty.AmountPercent.Amount = 100;
            penalty.AmountPercent.BasisType = AmountPercentTypeBasisType.Percent;
            policies.CancelPenalties = new CancelPenaltyType[] { penalty };
        }
    }
}
