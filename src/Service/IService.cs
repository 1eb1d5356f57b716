/*
 * Declares the service operations as web endpoints: Ping and Available answer GET requests, and
 * the rest take a POST body bound to the matching Information class. The Install path is mapped to
 * Update, which AldeRoService also uses to carry out Uninstall. SetVersion registers a new version
 * by pushing a branch. Most operations return a result object with a Status flag; Ping returns a
 * bare boolean, and Available returns both product lists.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using AldeRo.Model;

namespace AldeRo.Service
{
    [ServiceContract]
    interface IService
    {
        [OperationContract]
        [WebGet(UriTemplate = "Ping")]
        bool Ping();

        [OperationContract]
        [WebGet(UriTemplate = "Available")]
        ProductAvailableResult AvailableProducts();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Product")]
        CreateProductResult CreateProduct(CreateProductInformation createProductInformation);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Rollback")]
        RollbackResult Rollback(RollbackInformation rollbackInformation);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Uninstall")]
        UninstallResult Uninstall(UninstallInformation uninstallInformation);
        

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Install")]
        UpdateResult Update(UpdateInformation updateInformation);

        /// <summary>
        /// Used to set a new product version at mimelor
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SetVersion")]
        SetVersionResult SetVersion(SetVersionInformation setVersionInformation);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Authenticate")]
        AuthenticateResult Authenticate(AuthenticateInformation authenticationInformation);
    }
}
