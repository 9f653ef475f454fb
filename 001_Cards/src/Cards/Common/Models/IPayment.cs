/*
 * Collects product prices as items; Execute runs the payment and returns a success flag.
 */
using System;
using System.Threading.Tasks;

namespace Cards.Common.Models
{
    public interface IPayment : IDisposable
    {
        void AddItem(ProductPrice price);
        Task<bool> Execute();
    }
}
