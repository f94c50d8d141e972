// Client proxy for the city's ABRASF 2.02 NFS-e web service, in the form wsdl.exe gives, with the
// operations the plug-in calls.
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace proxy_webiss2_sinc
{
	[DesignerCategory("code")]
	[WebServiceBinding(Name = "NfseWSServiceSoap", Namespace = "http://nfse.abrasf.org.br")]
	public partial class NfseWSService : SoapHttpClientProtocol
	{
		/// <summary>
		/// Starts on the homologation host. CriaServico in the plug-in replaces Url with the
		/// address it is given before any call, so this default holds only for a proxy used without
		/// it.
		/// </summary>
		public NfseWSService()
		{
			this.Url = "https://homologacao.webiss.com.br/ws/nfse.asmx";
		}

		/// <summary>
		/// Document/literal wrapped: the two string arguments go as child elements of
		/// RecepcionarLoteRpsSincronoRequest in this namespace, and the reply's outputXML element
		/// comes back as the string result. The plug-in passes CABECALHO as the header XML and the
		/// serialized lot as the data XML.
		/// </summary>
		[SoapDocumentMethod("http://nfse.abrasf.org.br/RecepcionarLoteRpsSincrono", RequestElementName = "RecepcionarLoteRpsSincronoRequest", RequestNamespace = "http://nfse.abrasf.org.br", ResponseElementName = "RecepcionarLoteRpsSincronoResponse", ResponseNamespace = "http://nfse.abrasf.org.br", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("outputXML")]
		public string RecepcionarLoteRpsSincrono(string nfseCabecMsg, string nfseDadosMsg)
		{
			// Invoke returns the reply's parts in order, so results[0] is outputXML. A SOAP fault
			// is thrown as a SoapException instead, and in BeltaroEnviarLoteRps and
			// BeltaroCancelarNfse this call sits outside any try, so the exception reaches their
			// caller.
			object[] results = this.Invoke("RecepcionarLoteRpsSincrono", new object[] { nfseCabecMsg, nfseDadosMsg });
			return ((string)(results[0]));
		}

		/// <summary>
		/// Same wrapped shape as the other operations; only the SOAPAction and the element names
		/// change.
		/// </summary>
		[SoapDocumentMethod("http://nfse.abrasf.org.br/ConsultarNfsePorRps", RequestElementName = "ConsultarNfsePorRpsRequest", RequestNamespace = "http://nfse.abrasf.org.br", ResponseElementName = "ConsultarNfsePorRpsResponse", ResponseNamespace = "http://nfse.abrasf.org.br", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("outputXML")]
		public string ConsultarNfsePorRps(string nfseCabecMsg, string nfseDadosMsg)
		{
			object[] results = this.Invoke("ConsultarNfsePorRps", new object[] { nfseCabecMsg, nfseDadosMsg });
			return ((string)(results[0]));
		}

		[SoapDocumentMethod("http://nfse.abrasf.org.br/ConsultarNfsePorFaixa", RequestElementName = "ConsultarNfsePorFaixaRequest", RequestNamespace = "http://nfse.abrasf.org.br", ResponseElementName = "ConsultarNfsePorFaixaResponse", ResponseNamespace = "http://nfse.abrasf.org.br", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("outputXML")]
		public string ConsultarNfsePorFaixa(string nfseCabecMsg, string nfseDadosMsg)
		{
			object[] results = this.Invoke("ConsultarNfsePorFaixa", new object[] { nfseCabecMsg, nfseDadosMsg });
			return ((string)(results[0]));
		}

		/// <summary>
		/// The plug-in hands the returned outputXML, unparsed, to ConverteCancelarNfseRespostaOrig.
		/// </summary>
		[SoapDocumentMethod("http://nfse.abrasf.org.br/CancelarNfse", RequestElementName = "CancelarNfseRequest", RequestNamespace = "http://nfse.abrasf.org.br", ResponseElementName = "CancelarNfseResponse", ResponseNamespace = "http://nfse.abrasf.org.br", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("outputXML")]
		public string CancelarNfse(string nfseCabecMsg, string nfseDadosMsg)
		{
			object[] results = this.Invoke("CancelarNfse", new object[] { nfseCabecMsg, nfseDadosMsg });
			return ((string)(results[0]));
		}
	}
}
