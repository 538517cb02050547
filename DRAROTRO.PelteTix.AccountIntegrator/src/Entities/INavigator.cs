/*
 * Declares a stateless contract for stepping forward or back, left to implementing types.
 */
using DRAROTRO.PelteTix.AccountIntegrator.CloudConnector;
using System.ComponentModel.DataAnnotations;
using DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities;

namespace DRAROTRO.PelteTix.AccountIntegrator.Entities
{
    internal interface INavigator
    {
        void GoNext();
        void GoBack();
    }
}
