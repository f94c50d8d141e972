/*
 * Translates NFS-e requests and replies between the host's generic nfsetipos types and the
 * provider's nfse_webiss2_sinc_rtc types, and returns every outcome as ABRASF-shaped XML text
 * through a ref resposta string. Each query method has two paths. When the configurator complement
 * consultaExpediente reads "sim", it reads a saved reply from a file in the controle folder,
 * resolved by CaminhoControle, and cuts out its EnviarLoteRpsSincronoResposta block. Otherwise it
 * serializes the converted request, rewrites namespaces, posts it through NfseWSService with
 * CABECALHO, and maps CompNfse or message elements into the answer. BeltaroEnviarLoteRpsSincrono
 * polls lot status and then hands over to BeltaroConsultarLoteRps, whose live path builds an RPS
 * query and delegates to BeltaroConsultarNfseRps. The instance fields gsXmlPrefeitura and
 * gsNumeroNota carry the last raw city reply and invoice number from parsing to the later save,
 * and ConverteNfse and MontaRetCancelamento also write gsNumeroNota.
 */
using System;
using System.Collections.Generic;
using System.Web.Services;
using nfsetipos;
using System.Xml.Serialization;
using proxy_webiss2_sinc;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;
using nfsecomum;
using System.Xml;
using Funcoes;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Net;
using System.Text;

namespace plugins
{
	public partial class plugin_webiss2_sinc_rtc : IPluginSolucao
	{
		/// <summary>
		/// Last raw city reply, kept by the live query paths and passed to
		/// GravaXmlPrefeitura.GravaXmlPrefeituraConsulta together with gsNumeroNota.
		/// </summary>
		private string gsXmlPrefeitura = "";
		/// <summary>
		/// Invoice number of the last parsed reply. An empty string means nothing is saved.
		/// ConverteNfse and MontaRetCancelamento set it, and the query methods clear it before they
		/// parse a new reply.
		/// </summary>
		private string gsNumeroNota = "";
		
		/// <summary>
		/// Reports VERSAONOVA to the host through the ref parameter. The longer VERSAO text is only
		/// written to the log at the start of each operation.
		/// </summary>
		public void Versao(ref string versao) 
		{
			versao = VERSAONOVA;			
		}

		/// <summary>
		/// Hands both service endpoints back through the ref parameters. The host chooses between
		/// them. The production address is returned exactly as written, including its MUNICIPIOUF
		/// segment.
		/// </summary>
		public void RetornaURLs(ref string producao, ref string homologacao)
		{
			producao =  "https://MUNICIPIOUF.webiss.com.br/ws/nfse.asmx";
			homologacao = "https://homologacao.webiss.com.br/ws/nfse.asmx";
		}		

		/// <summary>
		/// Has the signature of a TLS certificate validation callback. It writes the certificate
		/// name to the log and accepts the certificate only when the policy errors value is None,
		/// so any chain or name mismatch is rejected.
		/// </summary>
		private static bool ValidaCertificado(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) 
		{		
			Log.WriteLine("Validando certificado: " + certificate.GetName());
			return sslPolicyErrors == SslPolicyErrors.None;
		}		

		/// <summary>
		/// Version value reported by Versao. VERSAO below is the text that the operation log lines
		/// append.
		/// </summary>
		private const string VERSAONOVA = "4";
		private const string VERSAO = "v4 12/05/2026";
		private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";
		/// <summary>
		/// SOAP header text that is sent as the first argument of every NfseWSService call here. It
		/// declares layout version 2.02, which matches the versao that ConverteEnviarLoteRpsEnvio
		/// writes on the lot.
		/// </summary>
		private const string CABECALHO = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>2.02</versaoDados></cabecalho>";		

		/// <summary>
		/// Sends the lot and then turns the result into a lot-query reply. If the send reply
		/// carries no protocol, it is returned with its root renamed. Otherwise the status is
		/// polled up to tentativas times, waiting intervalo seconds between polls. When the lot is
		/// final, or its state is unknown, the method ends with BeltaroConsultarLoteRps, which
		/// overwrites resposta with the converted invoice or error list.
		/// </summary>
		public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta) 
		{
			Log.WriteLine("plugin_webiss2_sinc_rtc BeltaroEnviarLoteRpsSincrono " + VERSAO);
			BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);

			// A reply without a Protocolo tag is treated as final. Renaming the root in the text,
			// including its closing tag, lets the caller handle it like a
			// ConsultarLoteRpsResposta.
			if (!resposta.Contains("<Protocolo>"))
			{
				resposta = resposta.Replace("EnviarLoteRpsResposta","ConsultarLoteRpsResposta");
			}
			else
			{
				// The protocol is the text between the first opening and first closing Protocolo
				// tags. For example, "<Protocolo>ABC123</Protocolo>" yields "ABC123". When
				// BeltaroConsultarLoteRps later runs its live path, it splits this value as
				// numero.serie.tipo.
				int posInicio = resposta.IndexOf("<Protocolo>") + "<Protocolo>".Length;
				int posFinal = resposta.IndexOf("</Protocolo>");
				string protocolo = resposta.Substring(posInicio, posFinal - posInicio);
			
				// The query reuses the provider identity of the sent lot (CPF or CNPJ, its element
				// choice, and the municipal registration) plus the protocol. The same object
				// serves the polling and the final BeltaroConsultarLoteRps call.
				BeltaroConsultarLoteRpsEnvio consultarLoteRpsEnvio = new BeltaroConsultarLoteRpsEnvio();
				consultarLoteRpsEnvio.ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio();
				consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Prestador = new tcIdentificacaoPrestador();	
				consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj = new tcCpfCnpj();
				consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
				consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName;
				consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal = envio.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
				consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Protocolo = protocolo;

				// situacao starts at "1" and bProcessou at false. When tentativas is zero or
				// negative, the loop never runs, neither flag changes, and resposta keeps the send
				// reply untouched.
				string situacao = "1";
				bool bProcessou = false;
				for (int i = 0; i < tentativas; i++)
				{
					// Each attempt replaces resposta. A reply without a Situacao element does not
					// sleep, so the next attempt follows at once.
					resposta = ConsultarSituacaoLoteRps(consultarLoteRpsEnvio, url, certificado);
					if (resposta.Contains("<Situacao>"))
					{
						bProcessou = true;
						posInicio = resposta.IndexOf("<Situacao>") + "<Situacao>".Length;
						posFinal = resposta.IndexOf("</Situacao>");
						situacao = resposta.Substring(posInicio, posFinal - posInicio);
						Log.WriteLine("Situacao: " + situacao);
						// Situacao 3 or 4 ends polling at once. Any other value waits intervalo
						// times 1000 milliseconds, including after the last attempt.
						if (situacao.Equals("3") || situacao.Equals("4")) break;
						Thread.Sleep(intervalo * 1000);
					}
				}

				// If the state is still 1 or 2 after all attempts, the caller gets the fixed
				// LoteNaoProcessado text, but only if at least one poll returned a Situacao.
				// Otherwise resposta stays as the last raw poll reply. Any other state, even an
				// unexpected text, goes on to the full lot query.
				if (situacao.Equals("1") || situacao.Equals("2"))
				{
					if (bProcessou) resposta = LoteNaoProcessado(situacao);
				}
				else
				{
					BeltaroConsultarLoteRps(consultarLoteRpsEnvio, url, certificado, ref resposta);
				}
			}
		}

		/// <summary>
		/// Builds a ConsultarLoteRpsResposta string. Situacao 4 carries a ListaNfse, 3 carries the
		/// provider's messages, and 1 carries a plugin E99 error. The answer comes either from a
		/// control file named after the CNPJ and protocol, or from a live RPS query. In the live
		/// path the protocol stands for an RPS and is split into number, series and type.
		/// </summary>
		public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
		{
			Log.WriteLine("plugin_webiss2_sinc_rtc BeltaroConsultarLoteRps " + VERSAO);

			XmlDocument xmlDoc;
			XmlNodeList numeroNota;
			string nfse;
			XmlNodeList lstMensagens;
			string msgs;
			XmlNode item;
			string respPrefAux = "";

			// The complement value is trimmed and lowercased, so " Sim " also selects the
			// control-file path. Any other value, empty text included, selects the live RPS query
			// below.
			if (FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "consultaExpediente").Trim().ToLower().Equals("sim"))
			{
				string respPrefe = "";

				try
				{
					// Creating the folder first means a missing folder leads to the file-not-found
					// catch below rather than a directory error. The path is built relative to the
					// process working directory.
					if (!Directory.Exists("controle"))
						System.IO.Directory.CreateDirectory("controle");
						
					// The file name is the CNPJ, a dot, and the protocol. For example, CNPJ X with
					// protocol 55 reads controle/X.55. Any failure here, a missing file or a name
					// that CaminhoControle rejects, becomes the fixed E99 reply with Situacao 1.
					string arq = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarLoteRpsEnvio.Protocolo;
					StreamReader controle = new StreamReader(CaminhoControle(arq));
					respPrefe = controle.ReadToEnd();
					controle.Close();
				}
				catch
				{
					resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin</Mensagem><Correcao>Arquivo inexistente na pasta controle</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
					return;
				}

				// Saved files may hold the reply escaped inside another document. Only the
				// less-than and greater-than entities are decoded, so other entities stay as they
				// are.
				if (respPrefe.Contains("&lt;") || respPrefe.Contains("&gt;"))
				{
					respPrefe = respPrefe.Replace("&lt;", "<").Replace("&gt;", ">");
				}

				//Trata RTC - São Carlos
				int posIniTxt = respPrefe.IndexOf("<EnviarLoteRpsSincronoResposta");
				// The file must contain the EnviarLoteRpsSincronoResposta opening tag. If it does
				// not, IndexOf gives -1 and Substring throws outside the try below, so the
				// exception reaches the caller instead of an E99 reply.
				respPrefe = respPrefe.Substring(posIniTxt);
				// Adding 32, the length of the closing tag, keeps that tag in the cut. LastIndexOf
				// is used so that a nested occurrence cannot cut the block short. Text after the
				// block, such as an outer envelope, is dropped.
				int posFimTxt = respPrefe.LastIndexOf("</EnviarLoteRpsSincronoResposta>") + 32;
				respPrefe = respPrefe.Substring(0, posFimTxt);

				Log.WriteLine("RESPOSTA TRATADA\r\n" + respPrefe);

				try
				{
					xmlDoc = new XmlDocument();
					numeroNota = null;
					xmlDoc.LoadXml(respPrefe);
					// The lookup matches the local name in any namespace. Any Numero element,
					// including one inside IdentificacaoRps, sends the reply down the invoice path
					// handled by the private MontaCompNfse.
					numeroNota = xmlDoc.GetElementsByTagName("Numero", "*");
					if (numeroNota != null && numeroNota.Count > 0)
					{
						nfse = MontaCompNfse(respPrefe, envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item);
						resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse>" + nfse + "</ListaNfse></ConsultarLoteRpsResposta>";
					}
					else
					{
						lstMensagens = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
						msgs = "";
						foreach (var objnode in lstMensagens)
						{							
							item = (XmlNode)objnode;	
							// Reads the first three children by position as code, message and
							// correction. A message with fewer than three children throws here,
							// and the catch below turns that into an E99 reply with Situacao 1.
							msgs += "<MensagemRetorno><Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem><Correcao>" + item.ChildNodes.Item(2).InnerText + "</Correcao></MensagemRetorno>";
						}
						resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno>" + msgs + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
					}
				}
				catch(System.Exception ex)
				{
					Log.WriteLine("Nota com erro 2: catch");

					// Unlike the live path of BeltaroConsultarNfseRps, which reports only
					// ex.Message, this places the full ex.ToString text, stack trace included, in
					// Correcao.
					resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin</Mensagem><Correcao>" + ex.ToString() + "</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
				}
			}
			else
			{
				// Live path: the lot query becomes an RPS query. Ambiente and Credenciais pass
				// through unchanged, and the provider identity is copied from the lot query.
				BeltaroConsultarNfseRpsEnvio envioRps = new BeltaroConsultarNfseRpsEnvio();
				envioRps.ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio();
				envioRps.ConsultarNfseRpsEnvio.Prestador = new tcIdentificacaoPrestador();
				envioRps.ConsultarNfseRpsEnvio.Prestador.CpfCnpj = new tcCpfCnpj();
				envioRps.ConsultarNfseRpsEnvio.IdentificacaoRps = new tcIdentificacaoRps();
				envioRps.Ambiente = envio.Ambiente;
				envioRps.Credenciais = envio.Credenciais;
				
				envioRps.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName;
				envioRps.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
				envioRps.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal = envio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;

				string numeroRps = "";
				string serieRps = "";
				string tipoRPS = "";
				try
				{
					// The protocol must read numero.serie.tipo. For example, "10.A.1" gives number
					// "10", series "A" and type 1. If there are fewer than three parts, indexing
					// throws before the number and series are assigned, the outer catch only logs,
					// and the request goes out without them.
					string[] sep_protocolo = envio.ConsultarLoteRpsEnvio.Protocolo.Split('.');
					if (sep_protocolo[0] != null) numeroRps = sep_protocolo[0].Trim();
					if (sep_protocolo[1] != null) serieRps = sep_protocolo[1].Trim();
					if (sep_protocolo[2] != null) tipoRPS = sep_protocolo[2].Trim();
					envioRps.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = numeroRps;
					envioRps.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie = serieRps;
					try
					{
						// A type that is not a valid sbyte, such as "X", is logged and leaves Tipo
						// at its default, while number and series stay set.
						envioRps.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo = sbyte.Parse(tipoRPS);
					}
					catch(Exception ex)
					{
						Log.WriteLine("ERRO ao selecionar o Tipo do RPS no Protocolo (numero.serie.tipo): " + ex.Message);
					}
				}
				catch
				{
					Log.WriteLine("ERRO: o formato correto do protocolo é: numero.serie.tipo do RPS");
				}

				respPrefAux = ""; 
				// Delegates to BeltaroConsultarNfseRps, which may itself read a control file or
				// call the service. Its reply is then re-wrapped as a lot-query answer.
				BeltaroConsultarNfseRps(envioRps, url, certificado, ref respPrefAux);
				Log.WriteLine("retorno BeltaroConsultarNfseRps\r\n" + respPrefAux);

				XmlDocument docxmlDoc = new XmlDocument();
				// The reply must be well-formed XML. This LoadXml is not inside a try, so a
				// malformed reply throws to the caller.
				docxmlDoc.LoadXml(respPrefAux);

				// A plain text check decides the path. Any reply mentioning ListaMensagemRetorno
				// becomes Situacao 3, and every other reply is treated as an invoice.
				if (respPrefAux.Contains("ListaMensagemRetorno"))
				{
					lstMensagens = docxmlDoc.GetElementsByTagName("MensagemRetorno", "*");
					respPrefAux = "";
					foreach (var objnode in lstMensagens)
					{							
						item = (XmlNode)objnode;
						// Accepts messages that lack a Correcao child. Exactly two children
						// produce a message without that element, and the first two children are
						// still read by position.
						if (item.ChildNodes.Count > 2)
						{
							respPrefAux += "<MensagemRetorno><Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem><Correcao>" + item.ChildNodes.Item(2).InnerText + "</Correcao></MensagemRetorno>";
						}
						else 
						{
							respPrefAux += "<MensagemRetorno><Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem></MensagemRetorno>";
						}	
					}
					resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno>" + respPrefAux + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
				}
				else
				{
					// Uses the FunGenericas builder, not the private MontaCompNfse, on the
					// ConsultarNfseRpsResposta text, and wraps the result in ListaNfse with
					// Situacao 4.
					resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse>" + FunGenericas.MontaCompNfse(respPrefAux, envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item) + "</ListaNfse></ConsultarLoteRpsResposta>";
				}

			}
		}

		/// <summary>
		/// Builds a ConsultarNfseRpsResposta string holding a CompNfse or a ListaMensagemRetorno.
		/// The reply comes from a control file named after the CNPJ and the RPS number, series and
		/// type, or from the live ConsultarNfsePorRps call. Only the live path saves the raw reply,
		/// and only when an invoice number was found.
		/// </summary>
		public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
		{
			Log.WriteLine("plugin_webiss2_sinc_rtc BeltaroConsultarNfseRps " + VERSAO);
			
			XmlDocument xmlDoc;
			XmlNodeList numeroNota;
			string nfse;
			XmlNodeList lstMensagens;
			string msgs;
			XmlNode item;
			nfse_webiss2_sinc_rtc.ConsultarNfseRpsEnvio envioPref;
			Stream streamReqPref;
			XmlSerializer serReqPref;
			byte[] bufReq;							
			string strReqPref;
			XmlDocument reqAux;							
			proxy_webiss2_sinc.NfseWSService nfseService;
			XmlNodeList CompNfse;
			XmlNodeList MensagemRetorno;
			string retornoErro, descricaoErro;
			XmlNode nodeMensagem;
			string codRetornoErro;
			string respPrefe = "";			

			// Same complement test as BeltaroConsultarLoteRps: the trimmed, lowercased value "sim"
			// selects the control file.
			if (FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "consultaExpediente").Trim().ToLower().Equals("sim"))
			{
				try
				{				
					if (!Directory.Exists("controle"))
						System.IO.Directory.CreateDirectory("controle");
						
					// The file name joins CNPJ, RPS number, series and type with dots. For
					// example, CNPJ X with RPS 10, series A and type 1 reads controle/X.10.A.1.
					// Tipo is an sbyte, so it is written as its decimal text.
					string arq = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;
					StreamReader controle = new StreamReader(CaminhoControle(arq));
					respPrefe = controle.ReadToEnd();
					controle.Close();
				}
				catch
				{
					resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin</Mensagem><Correcao>Arquivo inexistente na pasta controle</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
					return;
				}

				// Same decoding of the two angle-bracket entities as in BeltaroConsultarLoteRps,
				// for files that store the reply escaped.
				if (respPrefe.Contains("&lt;") || respPrefe.Contains("&gt;"))
				{
					respPrefe = respPrefe.Replace("&lt;", "<").Replace("&gt;", ">");
				}

				//Trata RTC - São Carlos
				int posIniTxt = respPrefe.IndexOf("<EnviarLoteRpsSincronoResposta");
				// As in BeltaroConsultarLoteRps, the file must contain the
				// EnviarLoteRpsSincronoResposta block, or Substring throws outside the try. The
				// +32 keeps the closing tag.
				respPrefe = respPrefe.Substring(posIniTxt);
				int posFimTxt = respPrefe.LastIndexOf("</EnviarLoteRpsSincronoResposta>") + 32;
				respPrefe = respPrefe.Substring(0, posFimTxt);

				Log.WriteLine("RESPOSTA TRATADA\r\n" + respPrefe);

				try
				{
					xmlDoc = new XmlDocument();
					numeroNota = null;
					xmlDoc.LoadXml(respPrefe);
					numeroNota = xmlDoc.GetElementsByTagName("Numero", "*");
					// Any Numero element in any namespace selects the invoice path. The private
					// MontaCompNfse result goes straight under the root, without a ListaNfse
					// wrapper.
					if (numeroNota != null && numeroNota.Count > 0)
					{
						nfse = MontaCompNfse(respPrefe, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item);
						resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + nfse + "</ConsultarNfseRpsResposta>";
					}
					else
					{
						lstMensagens = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
						msgs = "";
						foreach (var objnode in lstMensagens)
						{							
							item = (XmlNode)objnode;
							// The first three children are read by position. A shorter message
							// throws and ends in the E99 catch below.
							msgs += "<MensagemRetorno><Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem><Correcao>" + item.ChildNodes.Item(2).InnerText + "</Correcao></MensagemRetorno>";
						}
						resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + msgs + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
					}
				}
				catch(System.Exception ex)
				{
					Log.WriteLine("Nota com erro 2: catch");

					resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin</Mensagem><Correcao>" + ex.ToString() + "</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
				}
			}
			else
			{
				// Converte RTC
				envioPref = ConverteConsultarNfseRpsEnvio (envio.ConsultarNfseRpsEnvio);
				// The initial MemoryStream capacity is only a starting size, and the stream grows
				// for larger requests. The serialized bytes are read back whole, because the
				// position is rewound first.
				streamReqPref = new MemoryStream(512000);
				serReqPref = new XmlSerializer(typeof(nfse_webiss2_sinc_rtc.ConsultarNfseRpsEnvio));
				serReqPref.Serialize(streamReqPref, envioPref);
				streamReqPref.Seek(0, SeekOrigin.Begin);
				bufReq = new byte[streamReqPref.Length];
				streamReqPref.Read(bufReq,0,(int)streamReqPref.Length);
				
				strReqPref = System.Text.Encoding.UTF8.GetString(bufReq);	
				
				//Tratamento para não adicionar namespace no xml porque a prefeitura não aceita
				strReqPref = strReqPref.Replace("xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\"", "");
				// The root namespace becomes the ABRASF one without the .xsd suffix that NAMESPACE
				// and CABECALHO carry. Each replace only acts when the serializer emits exactly
				// the quoted namespace text.
				strReqPref = strReqPref.Replace("xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_envio.xsd\"", "xmlns=\"http://www.abrasf.org.br/nfse\"");
				
				Log.WriteLine ("ENVIO convertido\r\n" + strReqPref);
						
				reqAux = new XmlDocument();
				// Parsing the converted text makes malformed XML throw here, before anything is
				// sent.
				reqAux.LoadXml(strReqPref);

				//Chama o Servico do Provedor
				nfseService = new NfseWSService();						
				// The caller's URL replaces the proxy's built-in address, so RetornaURLs decides
				// only which endpoint the host passes in.
				nfseService.Url = url;			
				
				// The setting is process-wide on ServicePointManager. It stops later HTTP requests
				// in the whole process from waiting for a 100-Continue answer, not just this call.
				System.Net.ServicePointManager.Expect100Continue = false;
				
				// The client certificate is attached only for https URLs, while
				// BeltaroConsultarNfse attaches it always.
				if (url.StartsWith("https")) 
				{
					nfseService.ClientCertificates.Add(certificado);
				}

				// The header and body are passed as strings. The service returns the city's reply
				// as raw XML text, which is logged before any parsing.
				respPrefe = nfseService.ConsultarNfsePorRps(CABECALHO, strReqPref);
				Log.WriteLine("RESPOSTA\r\n" + respPrefe);
				// The raw city reply is kept in a field so it can be saved after parsing. Because
				// the field is per instance, concurrent calls on one instance overwrite each
				// other. The invoice number is cleared so only this reply's number can cause a save.
				gsXmlPrefeitura = respPrefe;
				gsNumeroNota = "";
				
				try
				{
					xmlDoc = new XmlDocument();
					xmlDoc.LoadXml(respPrefe);
					CompNfse = xmlDoc.GetElementsByTagName("CompNfse", "*");

					// A CompNfse element in any namespace marks success. The FunGenericas builder
					// fills gsNumeroNota through its ref parameter, which decides the save further
					// down.
					if (CompNfse != null && CompNfse.Count > 0)
					{		
						resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + FunGenericas.MontaCompNfse(respPrefe, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, ref gsNumeroNota) + "</ConsultarNfseRpsResposta>";
					}
					else
					{
						MensagemRetorno = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
						respPrefe = "";

						if (MensagemRetorno.Count > 0)
						{
							foreach (var objnode in MensagemRetorno)
							{							
								nodeMensagem = (XmlNode)objnode;
								// Each child is read by position, and a missing child yields an
								// empty string, so short messages do not throw here.
								codRetornoErro = nodeMensagem.ChildNodes.Item(0) != null ? nodeMensagem.ChildNodes.Item(0).InnerText : "";	
								retornoErro = nodeMensagem.ChildNodes.Item(1) != null ? nodeMensagem.ChildNodes.Item(1).InnerText : "";	
								descricaoErro = nodeMensagem.ChildNodes.Item(2) != null ? nodeMensagem.ChildNodes.Item(2).InnerText : "";							
								respPrefe += "<MensagemRetorno><Codigo>" + codRetornoErro + "</Codigo><Mensagem>" + retornoErro + "</Mensagem><Correcao>" + descricaoErro + "</Correcao></MensagemRetorno>";
							}
						}
						else
						{
							// A reply with neither CompNfse nor MensagemRetorno still produces a
							// message list, with a fixed E99 entry, so the caller never receives
							// an empty list.
							respPrefe = "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Retorno vazio da prefeitura. Verifique o log.</Mensagem></MensagemRetorno>";
						}

						resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + respPrefe + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
					}
					
				}
				catch(System.Exception ex)
				{
					// Malformed XML or a failure in the builder lands here. Only ex.Message goes
					// into Correcao. The save below still runs if gsNumeroNota was set before the
					// failure.
					Log.WriteLine("Nota com erro 2: catch: " + ex.Message);
					resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_webiss2_sinc_rtc</Mensagem><Correcao>" + ex.Message + "</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
				}
				
				// gsNumeroNota is set only when this reply held an invoice.
				if (gsNumeroNota != "")
				{
					// The save uses the raw reply in gsXmlPrefeitura, not the converted resposta,
					// keyed by the provider CNPJ and invoice number.
					GravaXmlPrefeitura.GravaXmlPrefeituraConsulta (envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
				}
			}
		}

		/// <summary>
		/// Queries invoices by number range and returns a ConsultarNfseFaixaResposta string with a
		/// ListaNfse or messages. The control-file path names the file after the CNPJ and the final
		/// number of the range. In the live path, a reply that is not XML throws to the caller,
		/// because parsing is not wrapped in a try.
		/// </summary>
		public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta) 
		{
			Log.WriteLine("plugin_webiss2_sinc_rtc BeltaroConsultarNfse " + VERSAO);
			
			XmlDocument xmlDoc;
			XmlNodeList numeroNota;
			string nfse;
			XmlNodeList lstMensagens;
			string msgs;
			XmlNode item;
			nfse_webiss2_sinc_rtc.ConsultarNfseFaixaEnvio envioPref;
			Stream streamReqPref;
			XmlSerializer serReqPref;
			byte[] bufReq;							
			string strReqPref;
			XmlDocument reqAux;							
			proxy_webiss2_sinc.NfseWSService nfseService;
			XmlNodeList CompNfse;
			XmlNodeList MensagemRetorno;
			XmlNode nodeFilho;
			XmlNodeList erro, erros;
			int i;
			string respPrefe = "";			

			// Same "sim" test on the consultaExpediente complement as the other queries.
			if (FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "consultaExpediente").Trim().ToLower().Equals("sim"))
			{
				try
				{				
					if (!Directory.Exists("controle"))
						System.IO.Directory.CreateDirectory("controle");
						
					// Only NumeroNfseFinal enters the name. For example, CNPJ X with range 5 to 9
					// reads controle/X.9, so ranges with the same end share one file.
					string arq = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal;
					StreamReader controle = new StreamReader(CaminhoControle(arq));
					respPrefe = controle.ReadToEnd();
					controle.Close();
				}
				catch
				{
					resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin</Mensagem><Correcao>Arquivo inexistente na pasta controle</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
					return;
				}

				// The two angle-bracket entities are decoded, as in the other control-file paths.
				if (respPrefe.Contains("&lt;") || respPrefe.Contains("&gt;"))
				{
					respPrefe = respPrefe.Replace("&lt;", "<").Replace("&gt;", ">");
				}

				//Trata RTC - São Carlos
				int posIniTxt = respPrefe.IndexOf("<EnviarLoteRpsSincronoResposta");
				// The block must be present, or this Substring throws outside the try. The end cut
				// keeps the 32-character closing tag.
				respPrefe = respPrefe.Substring(posIniTxt);
				int posFimTxt = respPrefe.LastIndexOf("</EnviarLoteRpsSincronoResposta>") + 32;
				respPrefe = respPrefe.Substring(0, posFimTxt);

				Log.WriteLine("RESPOSTA TRATADA\r\n" + respPrefe);

				try
				{
					xmlDoc = new XmlDocument();
					numeroNota = null;
					xmlDoc.LoadXml(respPrefe);
					numeroNota = xmlDoc.GetElementsByTagName("Numero", "*");
					// Any Numero element triggers the private MontaCompNfse, which yields one
					// CompNfse inside ListaNfse, even when the range covers several notes.
					if (numeroNota != null && numeroNota.Count > 0)
					{
						nfse = MontaCompNfse(respPrefe, envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item);
						resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaNfse>" + nfse + "</ListaNfse></ConsultarNfseFaixaResposta>";
					}
					else
					{
						lstMensagens = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
						msgs = "";
						foreach (var objnode in lstMensagens)
						{							
							item = (XmlNode)objnode;
							// Children are read by position. A message with fewer than three
							// children throws into the E99 catch.
							msgs += "<MensagemRetorno><Codigo>" + item.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + item.ChildNodes.Item(1).InnerText + "</Mensagem><Correcao>" + item.ChildNodes.Item(2).InnerText + "</Correcao></MensagemRetorno>";
						}
						resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + msgs + "</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
					}
				}
				catch(System.Exception ex)
				{
					Log.WriteLine("Nota com erro 2: catch");

					resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin</Mensagem><Correcao>" + ex.ToString() + "</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
				}
			}
			else
			{
				//Converte RTC
				envioPref = ConverteConsultarNfseEnvio (envio.ConsultarNfseFaixaEnvio);
				// The serialize-and-read-back steps are the same as in BeltaroConsultarNfseRps,
				// applied to the range request built by ConverteConsultarNfseEnvio.
				streamReqPref = new MemoryStream(512000);
				serReqPref = new XmlSerializer(typeof(nfse_webiss2_sinc_rtc.ConsultarNfseFaixaEnvio));
				serReqPref.Serialize(streamReqPref, envioPref);
				streamReqPref.Seek(0, SeekOrigin.Begin);
				bufReq = new byte[streamReqPref.Length];
				streamReqPref.Read(bufReq,0,(int)streamReqPref.Length);
				
				strReqPref = System.Text.Encoding.UTF8.GetString(bufReq);				       			
				// The complex-types namespace is removed entirely, and the range-query namespace
				// is swapped for the ABRASF one without .xsd.
				strReqPref = strReqPref.Replace("xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\"", "");
				strReqPref = strReqPref.Replace("xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_envio.xsd\"", "xmlns=\"http://www.abrasf.org.br/nfse\"");
				
				Log.WriteLine ("ENVIO convertido\r\n" + strReqPref);

				reqAux = new XmlDocument();
				// Parsing the request text makes malformed XML throw before the call.
				reqAux.LoadXml(strReqPref);
				
				nfseService = new NfseWSService();						
				// The certificate is attached next, whatever the URL scheme.
				nfseService.Url = url;
				
				//Envia para a prefeitura							
				nfseService.ClientCertificates.Add (certificado);
				// The raw reply is stored before parsing. Because gsNumeroNota is cleared right
				// after, the save check at the end cannot fire from an earlier call's number.
				respPrefe = nfseService.ConsultarNfsePorFaixa(CABECALHO, strReqPref);
				gsXmlPrefeitura = respPrefe;
				// This query sets no invoice number, so a number left by an earlier call must not
				// cause a save below.
				gsNumeroNota = "";
				
				Log.WriteLine("RESPOSTA\r\n" + respPrefe);
				
				xmlDoc = new XmlDocument();
				// No try surrounds this parse or the branches below, so an unparseable reply or a
				// failure in the private MontaCompNfse propagates to the caller.
				xmlDoc.LoadXml(respPrefe);
				
				//Processar Retorno Prefeitura
				CompNfse = xmlDoc.GetElementsByTagName("CompNfse", "*");
				
				// Success takes priority. Erro elements are checked before MensagemRetorno ones.
				// If the reply has none of the three, resposta keeps whatever value the caller
				// passed in.
				if (CompNfse != null && CompNfse.Count > 0)
				{					
					// The answer carries no XML declaration here, unlike the error answers below.
					nfse = MontaCompNfse(respPrefe, envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item);
					resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaNfse>" + nfse + "</ListaNfse></ConsultarNfseFaixaResposta>";
				}
				else
				{			
					string resp_cod = "";

					MensagemRetorno = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
					
					// Trata retorno com tag Erro
					erro = xmlDoc.GetElementsByTagName("Erro", "*");
					// Erro children are matched by local name, so their order does not matter, and
					// a missing child leaves an empty field. Only the code is trimmed.
					if (erro != null && erro.Count > 0)
					{
						erros = xmlDoc.GetElementsByTagName("Erro", "*");
						// Logs the count and the first error's text. It cannot fail on index 0,
						// because the check above ensures there is at least one.
						Log.WriteLine("Erro:" + erros.Count + "|"+erros[0].InnerText);
						if (erros != null && erros.Count > 0)
						{
							for (i = 0; i < erros.Count; ++i)
							{
								item = erros[i];
								Log.WriteLine("Erro:" + item.InnerText);					
								string codigoErro="";
								string msgErro	="";
								string corrigirErro	="";
								
								foreach (var objnode in item.ChildNodes)
								{													
									nodeFilho = (XmlNode)objnode;
									if (nodeFilho.LocalName.Equals("ErroID"))
									{
										codigoErro = nodeFilho.InnerText;
									}
									else if (nodeFilho.LocalName.Equals("ErroMensagem"))
									{
										msgErro = nodeFilho.InnerText;
									}
									else if (nodeFilho.LocalName.Equals("ErroSolucao"))
									{
										corrigirErro = nodeFilho.InnerText;
									}
								}

								// Each Erro becomes one MensagemRetorno, with ErroID as Codigo,
								// ErroMensagem as Mensagem and ErroSolucao as Correcao.
								resp_cod = resp_cod + "<MensagemRetorno><Codigo>" + codigoErro.Trim()+ "</Codigo><Mensagem>"+ msgErro + "</Mensagem><Correcao>" + corrigirErro + "</Correcao></MensagemRetorno>" ;
							}
						}
						
						resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>"+ resp_cod  +"</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
					} 
					else if (MensagemRetorno != null && MensagemRetorno.Count > 0)
					{
						// The lookup is repeated. Codigo and Mensagem are matched by local name,
						// and any Correcao in the reply is replaced by a fixed hint.
						MensagemRetorno = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
						Log.WriteLine("MensagemRetorno:" + MensagemRetorno.Count + "|"+MensagemRetorno[0].InnerText);
						if (MensagemRetorno != null && MensagemRetorno.Count > 0)
						{						
							for (i = 0; i < MensagemRetorno.Count; ++i)
							{													
								item = MensagemRetorno[i];
								Log.WriteLine("erro:" + item.InnerText);
								string codigoErro="";
								string msgErro	="";
								
								foreach (var objnode in item.ChildNodes)
								{													
									nodeFilho = (XmlNode)objnode;
									if (nodeFilho.LocalName.Equals("Codigo"))
									{
										codigoErro = nodeFilho.InnerText;
									}
									else if (nodeFilho.LocalName.Equals("Mensagem"))
									{
										msgErro = nodeFilho.InnerText;
									}
								}
								
								resp_cod = resp_cod  + "<MensagemRetorno><Codigo>" + codigoErro.Trim()+ "</Codigo><Mensagem>"+ msgErro + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno>" ;					
							}
						}
						
						resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>"+ resp_cod +"</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
					}
				}

				// respPrefe still holds the raw city reply here, because nothing in this branch
				// reassigns it after the call.
				Log.WriteLine("RESPOSTA convertida\r\n" + respPrefe);

				if (gsNumeroNota != "")
				{
					GravaXmlPrefeitura.GravaXmlPrefeituraConsulta (envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
				}
			}
		}

		private string ConsultarSituacaoLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
		{
			return Rotinas.OperacaoNaoImplementada("ConsultarSituacaoLoteRps");
		}		

		/// <summary>
		/// Resolves a file name inside the controle folder under the current working directory.
		/// GetFullPath collapses segments such as "..", so a name that climbs out no longer starts
		/// with the folder path and throws UnauthorizedAccessException. The callers' catch blocks
		/// turn that into their E99 reply. The prefix comparison ignores case.
		/// </summary>
		private static string CaminhoControle(string arq)
		{
			// The trailing separator stops a sibling folder whose name merely begins with
			// controle, such as controle2, from passing the prefix test.
			string pasta = Path.GetFullPath("controle") + Path.DirectorySeparatorChar;
			string caminho = Path.GetFullPath(Path.Combine(pasta, arq));
			if (!caminho.StartsWith(pasta, StringComparison.OrdinalIgnoreCase))
				throw new UnauthorizedAccessException("Arquivo fora da pasta controle");
			return caminho;
		}
		
        /// <summary>
        /// Builds one minimal CompNfse from a city reply. The invoice number, verification code and
        /// issue date come from the first matching elements. The RPS identity comes from the first
        /// IdentificacaoRps, and competence from the first InfDeclaracaoPrestacaoServico. Status,
        /// Simples option and fiscal incentive are always written as 0, 2 and 2. The control-file
        /// paths and BeltaroConsultarNfse use it.
        /// </summary>
        private string MontaCompNfse(string respPrefeitura, string cnpj)
        {
        	XmlDocument xmlDoc;
        	XmlNodeList numeroNota;
        	string nfse ;
			string numeroNFSE;

			XmlNodeList IdentificacaoRPS;
			XmlNodeList InfDeclServ;
			string RPS_Numero;
			string RPS_Serie;
			string RPS_Tipo;
			string Competencia;
			XmlNodeList DataEmiss;
			XmlNodeList CodVerif;
						
			xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(respPrefeitura);
			// The first Numero in document order becomes the invoice number. When no Numero
			// exists, it stays empty, but the later lookups still require their elements.
			numeroNota = xmlDoc.GetElementsByTagName("Numero", "*");
			numeroNFSE = "";
			if (numeroNota != null && numeroNota.Count > 0)
			{
				// Same rule as VerificaNumeroNfseParam, written inline. When the parameter is
				// false, the number passes through retornaNumeroNfse, otherwise it is kept as
				// received.
				if (!FunGenericas.CarregaParamNumeroNotaPrefeitura(cnpj))
				{
					numeroNFSE = FunGenericas.retornaNumeroNfse(numeroNota[0].InnerText);
				}
				else numeroNFSE = numeroNota[0].InnerText;
			}

			// These two lookups take no namespace argument, so they match the qualified name
			// exactly. The reply must carry IdentificacaoRps and InfDeclaracaoPrestacaoServico
			// unprefixed, or the [0] below yields null and the next line throws.
			IdentificacaoRPS = xmlDoc.GetElementsByTagName("IdentificacaoRps");
			InfDeclServ = xmlDoc.GetElementsByTagName("InfDeclaracaoPrestacaoServico");
			// The RPS children are taken by position as number, series and type, so their order in
			// the reply must be exactly that.
			RPS_Numero = IdentificacaoRPS[0].ChildNodes[0].InnerText;
			RPS_Serie = IdentificacaoRPS[0].ChildNodes[1].InnerText;
			RPS_Tipo = IdentificacaoRPS[0].ChildNodes[2].InnerText;
			// The second child of InfDeclaracaoPrestacaoServico is used as competence, whatever
			// its name. Its text gets T00:00:00 appended and serves as both the RPS DataEmissao
			// and Competencia.
			Competencia = InfDeclServ[0].ChildNodes[1].InnerText;
			DataEmiss = xmlDoc.GetElementsByTagName("DataEmissao", "*");
			CodVerif = xmlDoc.GetElementsByTagName("CodigoVerificacao", "*");

        	// The verification code and date are read with [0] directly, so a reply without them
        	// throws inside this concatenation.
        	nfse = "<CompNfse>" +
					"<Nfse>" +
					"<InfNfse>" +
					"<Numero>" + numeroNFSE + "</Numero>" +
					"<CodigoVerificacao>" + CodVerif[0].InnerText + "</CodigoVerificacao>" +
					"<DataEmissao>" + DataEmiss[0].InnerText + "</DataEmissao>" +
					"<DeclaracaoPrestacaoServico>" +
					"<InfDeclaracaoPrestacaoServico>" +
					"<Rps>" +
					"<IdentificacaoRps>" +
					"<Numero>" + RPS_Numero + "</Numero>" +
					"<Serie>" + RPS_Serie + "</Serie>" +
					"<Tipo>" + RPS_Tipo + "</Tipo>" +
					"</IdentificacaoRps>" +
					"<DataEmissao>" + Competencia + "T00:00:00</DataEmissao> <Status>0</Status>" +
					"</Rps>" +
					"<Competencia>" + Competencia + "T00:00:00</Competencia>" +
					"<OptanteSimplesNacional>2</OptanteSimplesNacional>" +
					"<IncentivoFiscal>2</IncentivoFiscal>" +
					"</InfDeclaracaoPrestacaoServico>" +
					"</DeclaracaoPrestacaoServico>" +
					"</InfNfse>" +
					"</Nfse>" +
					"</CompNfse>";
			return nfse;
		}		
		
		//converte
		private nfse_webiss2_sinc_rtc.EnviarLoteRpsSincronoEnvio ConverteEnviarLoteRpsEnvio(EnviarLoteRpsEnvio orig, BeltaroEnviarLoteRpsEnvio envio)
		{
			// Converts the generic lot into the provider's synchronous envelope, one declaration
			// per RPS. Ids get the prefixes "Lote" and "Rps", and versao is 2.02. ListaRps is
			// sized by QuantidadeRps, so a count above the source list length throws on indexing,
			// and a smaller count drops the extra RPS. envio supplies the ComplementoServicos and
			// ComplementoLote data used below.
			nfse_webiss2_sinc_rtc.EnviarLoteRpsSincronoEnvio dest = new nfse_webiss2_sinc_rtc.EnviarLoteRpsSincronoEnvio();

			dest.LoteRps = new nfse_webiss2_sinc_rtc.tcLoteRps();
			dest.LoteRps.Id = "Lote" + orig.LoteRps.Id;
			dest.LoteRps.NumeroLote = orig.LoteRps.NumeroLote;
			dest.LoteRps.CpfCnpj = new nfse_webiss2_sinc_rtc.tcCpfCnpj();
			dest.LoteRps.CpfCnpj.ItemElementName = (orig.LoteRps.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj) ? nfse_webiss2_sinc_rtc.ItemChoiceType.Cnpj : nfse_webiss2_sinc_rtc.ItemChoiceType.Cpf;
			dest.LoteRps.CpfCnpj.Item = orig.LoteRps.CpfCnpj.Item;
			dest.LoteRps.InscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;
			dest.LoteRps.QuantidadeRps = orig.LoteRps.QuantidadeRps;
			dest.LoteRps.versao = "2.02";
			dest.LoteRps.ListaRps = new nfse_webiss2_sinc_rtc.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];

			for (int i=0; i < dest.LoteRps.QuantidadeRps; i++)
			{				
				dest.LoteRps.ListaRps[i] = new nfse_webiss2_sinc_rtc.tcDeclaracaoPrestacaoServico();
				dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new nfse_webiss2_sinc_rtc.tcInfDeclaracaoPrestacaoServico();
				dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps = new nfse_webiss2_sinc_rtc.tcInfRps();
				dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Servico = new nfse_webiss2_sinc_rtc.tcDadosServico();
				dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Prestador = new nfse_webiss2_sinc_rtc.tcIdentificacaoPrestador();		
				// Every RPS gets an empty IBSCBS group first. If the source has IBSCBS, it is
				// replaced below with a fully built one. If not, this empty group with empty
				// valores stays on the request.
				dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS = new nfse_webiss2_sinc_rtc.TCRTCInfoIBSCBS();
				dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.valores = new nfse_webiss2_sinc_rtc.TCRTCInfoValoresIBSCBS();
				
				nfse_webiss2_sinc_rtc.tcInfRps rps = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
				tcInfDeclaracaoPrestacaoServico origDecServico;
				nfse_webiss2_sinc_rtc.tcInfDeclaracaoPrestacaoServico declaracaoServico;
				
				nfse_webiss2_sinc_rtc.tcDadosServico dadosServicoDest;
				
				nfse_webiss2_sinc_rtc.tcIdentificacaoPrestador dadosPrestDest;

				tcInfRps origRps ;
				tcDadosServico origDadosServico ;
				
				tcValoresDeclaracaoServico origValoresDeclaracao;					
				nfse_webiss2_sinc_rtc.tcValoresDeclaracaoServico valoresServico;

				origDecServico = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
				declaracaoServico = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
            	dadosServicoDest = declaracaoServico.Servico;
				
				dadosPrestDest = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Prestador;				
				
				origRps = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
				declaracaoServico.Competencia = origDecServico.Competencia;
				// The declaration Id is the RPS number itself, while the Rps element Id gets the
				// "Rps" prefix a few lines below.
				declaracaoServico.Id = origRps.IdentificacaoRps.Numero;
				origDadosServico = origDecServico.Servico;

				rps.Id = "Rps" + origRps.Id;
				rps.IdentificacaoRps = new nfse_webiss2_sinc_rtc.tcIdentificacaoRps();
				rps.IdentificacaoRps.Numero = origRps.IdentificacaoRps.Numero;
				rps.IdentificacaoRps.Serie = origRps.IdentificacaoRps.Serie;
				rps.IdentificacaoRps.Tipo = origRps.IdentificacaoRps.Tipo;
				rps.DataEmissao = origRps.DataEmissao;
				
				dadosServicoDest.ExigibilidadeISS = origDadosServico.ExigibilidadeISS;

				if (origDecServico.IBSCBS != null)
				{
					// valores, trib and gIBSCBS are created up front, so the trib copy and the CST
					// lines at the end of this block can write into them without null checks on
					// the destination.
					declaracaoServico.IBSCBS = new nfse_webiss2_sinc_rtc.TCRTCInfoIBSCBS();
					declaracaoServico.IBSCBS.valores = new nfse_webiss2_sinc_rtc.TCRTCInfoValoresIBSCBS();
					declaracaoServico.IBSCBS.valores.trib = new nfse_webiss2_sinc_rtc.TCRTCInfoTributosIBSCBS();
					declaracaoServico.IBSCBS.valores.trib.gIBSCBS = new nfse_webiss2_sinc_rtc.TCRTCInfoTributosSitClas();
				
					declaracaoServico.IBSCBS.finNFSe = nfse_webiss2_sinc_rtc.TSRTCFinNFSe.Item0;
					
					// Verificando se a nota vai ter dados de nota referenciada
					if(origDecServico.IBSCBS.gRefNFSe != null && origDecServico.IBSCBS.gRefNFSe.refNFSe.Count > 0)dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.gRefNFSe = origDecServico.IBSCBS.gRefNFSe.refNFSe.ToArray();
					
					// STRING PARA O ENUM TSRTCTpOper e TSRTCTpEnteGov
					nfse_webiss2_sinc_rtc.TSRTCTpOper tipoOper = RetornaTipoOperacao(origDecServico.IBSCBS.tpOper, dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.tpOper);
					// Unknown or empty codes fall back to the value already on the fresh object,
					// which is the enum's default member.
					nfse_webiss2_sinc_rtc.TSRTCTpEnteGov enteGov = RetornaTipoEnteGov(origDecServico.IBSCBS.tpEnteGov, dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.tpEnteGov);
					
					dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.tpOper = tipoOper;
					dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.tpEnteGov = enteGov;
					
					// A fixed list of service item codes. It only decides whether tpOperSpecified
					// is set when the operation type is neither 2 nor 3.
					List<string> serviçosNaoTributado = new List<string>
					{
					    "2505",
					    "1509",
					    "1712",
					    "1005"
					};	
					
					// XmlSerializer writes tpOper and tpEnteGov only when their Specified flags
					// are true. Types 2 and 3 send both. A listed service item sends only tpOper.
					// All other cases send neither, even though the values are assigned.
					if(tipoOper == nfse_webiss2_sinc_rtc.TSRTCTpOper.Item2 || tipoOper == nfse_webiss2_sinc_rtc.TSRTCTpOper.Item3)
					{
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.tpEnteGovSpecified = true;				
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.tpOperSpecified = true;
					}
					else if(serviçosNaoTributado.Contains(orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Servico.ItemListaServico))
					{
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.tpOperSpecified = true;
					}					
					
					// indDest "0" maps to Item0, and any other value maps to Item1, which requires
					// the recipient block below.
					declaracaoServico.IBSCBS.indDest = (origDecServico.IBSCBS.indDest.ToString() == "0") ? nfse_webiss2_sinc_rtc.TSRTCIndDest.Item0 : nfse_webiss2_sinc_rtc.TSRTCIndDest.Item1;
					dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.indDest = (origDecServico.IBSCBS.indDest.ToString() == "0") ? nfse_webiss2_sinc_rtc.TSRTCIndDest.Item0 : nfse_webiss2_sinc_rtc.TSRTCIndDest.Item1;
				
					// With Item1, the source must carry dest and dest.end. They are read without
					// null checks, and the recipient document type is mapped through
					// MapeiaDocumento.
					if(dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.indDest == nfse_webiss2_sinc_rtc.TSRTCIndDest.Item1)
					{
						declaracaoServico.IBSCBS.dest = new nfse_webiss2_sinc_rtc.TCRTCInfoDest();
						declaracaoServico.IBSCBS.dest.end = new nfse_webiss2_sinc_rtc.TCEndereco();
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.xNome = origDecServico.IBSCBS.dest.xNome;
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.email = origDecServico.IBSCBS.dest.email;
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.fone = origDecServico.IBSCBS.dest.fone;					
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.Item = origDecServico.IBSCBS.dest.Item;					
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.ItemElementName = MapeiaDocumento(origDecServico.IBSCBS.dest.ItemElementName);
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.end.xLgr = origDecServico.IBSCBS.dest.end.xLgr;
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.end.nro = origDecServico.IBSCBS.dest.end.nro;
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.end.xCpl = origDecServico.IBSCBS.dest.end.xCpl;
						dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.end.xBairro = origDecServico.IBSCBS.dest.end.xBairro;
						
						// Only the endNac choice is read as a national address, with CEP and
						// municipality code. Any other choice is read as a foreign address. If
						// Item does not hold the matching type, the "as" cast yields null and the
						// next line throws.
						if(origDecServico.IBSCBS.dest.end.ItemElementName == tcEndChoice.endNac)
						{
							tcEndNac endDest = origDecServico.IBSCBS.dest.end.Item as tcEndNac;
							nfse_webiss2_sinc_rtc.TCEnderNac endNacDest = new nfse_webiss2_sinc_rtc.TCEnderNac();
							endNacDest.CEP = endDest.CEP;
							endNacDest.cMun = endDest.cMun;					
							
							dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.end.Item = endNacDest;						
						}
						else
						{
							tcEndExt endDest = origDecServico.IBSCBS.dest.end.Item as tcEndExt;
							nfse_webiss2_sinc_rtc.TCEnderExt endExtDest = new nfse_webiss2_sinc_rtc.TCEnderExt();
							endExtDest.cPais = endDest.cPais;
							endExtDest.cEndPost = endDest.cEndPost;
							endExtDest.xCidade = endDest.xCidade;
							endExtDest.xEstProvReg = endDest.xEstProvReg;
							
							dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.dest.end.Item = endExtDest;
						}
						
					}				
					
					// A property takes its cCIB when it is non-empty. Otherwise an address is
					// used, with CEP preferred over a foreign address. If both cCIB and address
					// are missing, only the registration number is sent.
					if(origDecServico.IBSCBS.imovel != null)
					{
						declaracaoServico.IBSCBS.imovel = new nfse_webiss2_sinc_rtc.TCRTCInfoImovel();
						declaracaoServico.IBSCBS.imovel.inscImobFisc = origDecServico.IBSCBS.imovel.inscImobFisc;
						
						if(!string.IsNullOrEmpty(origDecServico.IBSCBS.imovel.cCIB))
						{
      						declaracaoServico.IBSCBS.imovel.Item = origDecServico.IBSCBS.imovel.cCIB;
    					} 
						else if(origDecServico.IBSCBS.imovel.end != null)
						{
							nfse_webiss2_sinc_rtc.TCEnderObraEvento endObraDest = new nfse_webiss2_sinc_rtc.TCEnderObraEvento();
							endObraDest.xLgr = origDecServico.IBSCBS.imovel.end.xLgr;
							endObraDest.nro = origDecServico.IBSCBS.imovel.end.nro;
							endObraDest.xCpl = origDecServico.IBSCBS.imovel.end.xCpl;
							endObraDest.xBairro = origDecServico.IBSCBS.imovel.end.xBairro;
							
							if(!string.IsNullOrEmpty(origDecServico.IBSCBS.imovel.end.CEP))
							{
								endObraDest.Item = origDecServico.IBSCBS.imovel.end.CEP;
							}
							else if(origDecServico.IBSCBS.imovel.end.endExt != null)
							{	                                
								nfse_webiss2_sinc_rtc.TCEnderExtSimples endObraDestExt = new nfse_webiss2_sinc_rtc.TCEnderExtSimples();
								endObraDestExt.cEndPost = origDecServico.IBSCBS.imovel.end.endExt.cEndPost;
								endObraDestExt.xCidade = origDecServico.IBSCBS.imovel.end.endExt.xCidade;
								endObraDestExt.xEstProvReg = origDecServico.IBSCBS.imovel.end.endExt.xEstProvReg;
								
								endObraDest.Item = endObraDestExt;				
							}				
							
							declaracaoServico.IBSCBS.imovel.Item = endObraDest;
						}
					}
					
					// gReeRepRes
					if(origDecServico.IBSCBS != null && origDecServico.IBSCBS.valores != null)
					{
						if (origDecServico.IBSCBS.valores.gReeRepRes != null && origDecServico.IBSCBS.valores.gReeRepRes.documentos != null)
						{
							List<nfse_webiss2_sinc_rtc.TCRTCListaDoc> gReeRepResList = new List<nfse_webiss2_sinc_rtc.TCRTCListaDoc>();

							// Each reimbursement document becomes one TCRTCListaDoc. A document
							// whose choice matches none of the three kinds is still added, with a
							// null Item.
							foreach (var doc in origDecServico.IBSCBS.valores.gReeRepRes.documentos)
							{
							    var destDoc = new nfse_webiss2_sinc_rtc.TCRTCListaDoc();

							    // Determina o tipo 'Item' de acordo com o ItemElementName original
							    if (doc.ItemElementName == tcDocumentosChoiceType.documentoDFe)
							    {
							        var origItemDFe = doc.Item as tcDFeNacional;
							        var destItemDFe = new nfse_webiss2_sinc_rtc.TCRTCListaDocDFe();
							        // The enum is found by name, "Item" followed by the source
							        // code. For example, code 1 gives Item1. A code with no such
							        // member makes Enum.Parse throw ArgumentException.
							        destItemDFe.tipoChaveDFe = (nfse_webiss2_sinc_rtc.TSRTCTipoChaveDFe)Enum.Parse(typeof(nfse_webiss2_sinc_rtc.TSRTCTipoChaveDFe), "Item" + origItemDFe.tipoChaveDFe);
							        destItemDFe.xTipoChaveDFe = origItemDFe.xTipoChaveDFe;
							        destItemDFe.chaveDFe = origItemDFe.chaveDFe;

							        destDoc.Item = destItemDFe;
							    }
							    else if (doc.ItemElementName == tcDocumentosChoiceType.docFiscalOutro)
							    {
							        var origItemOutro = doc.Item as tcDocFiscalOutro;
							        var destItemOutro = new nfse_webiss2_sinc_rtc.TCRTCListaDocFiscalOutro();
							        destItemOutro.cMunDocFiscal = origItemOutro.cMunDocFiscal;
							        destItemOutro.nDocFiscal = origItemOutro.nDocFiscal;
							        destItemOutro.xDocFiscal = origItemOutro.xDocFiscal;

							        destDoc.Item = destItemOutro;
							    }
							    else if (doc.ItemElementName == tcDocumentosChoiceType.docOutro)
							    {
							        var origItemDocOutro = doc.Item as tcDocOutro;
							        var destItemDocOutro = new nfse_webiss2_sinc_rtc.TCRTCListaDocOutro();
							        destItemDocOutro.nDoc = origItemDocOutro.nDoc;
							        destItemDocOutro.xDoc = origItemDocOutro.xDoc;

							        destDoc.Item = destItemDocOutro;
							    }

							    // Preenche o fornecedor (fornec)
							    if (doc.fornec != null)
							    {
							        // The supplier's document choice is mapped by enum member
							        // name, so both enums must share the member names in use. A
							        // name missing on the provider side throws.
							        var tipoElemento = (nfse_webiss2_sinc_rtc.ItemChoiceType2)Enum.Parse(typeof(nfse_webiss2_sinc_rtc.ItemChoiceType2), doc.fornec.ItemElementName.ToString());
							        destDoc.fornec = new nfse_webiss2_sinc_rtc.TCRTCListaDocFornec
							        {
							            Item = doc.fornec.Item,
							            ItemElementName = tipoElemento,
							            xNome = doc.fornec.xNome
							        };
							    }

							    // Demais campos
							    destDoc.dtEmiDoc = doc.dtEmiDoc;
							    destDoc.dtCompDoc = doc.dtCompDoc;

							    // Converte tpReeRepRes e xTpReeRepRes
							    nfse_webiss2_sinc_rtc.TSRTCTpReeRepRes tpReeRepResEnum = (nfse_webiss2_sinc_rtc.TSRTCTpReeRepRes)Enum.Parse(typeof(nfse_webiss2_sinc_rtc.TSRTCTpReeRepRes), doc.tpReeRepRes.ToString());
							    // The type is matched by enum member name, as for the supplier
							    // choice. The amount below is written with two decimals and a dot,
							    // whatever the culture. For example, 1234.5 becomes "1234.50".
							    destDoc.tpReeRepRes = tpReeRepResEnum;
							    destDoc.xTpReeRepRes = doc.xTpReeRepRes;

							    // Formatando o campo decimal
							    destDoc.vlrReeRepRes = doc.vlrReeRepRes.ToString("0.00", CultureInfo.InvariantCulture);

							    gReeRepResList.Add(destDoc);
							}

							//Atribuindo tudo ao campo que tem que ter
							declaracaoServico.IBSCBS.valores.gReeRepRes = gReeRepResList.ToArray();
						}

						// trib
						if (origDecServico.IBSCBS.valores.trib != null && origDecServico.IBSCBS.valores.trib.gIBSCBS != null)
						{
						    // Copies CST, class and presumed-credit codes into the group created
						    // earlier. The optional regular-taxation and deferral subgroups are
						    // built only when the source has them.
						    var origGIBSCBS = origDecServico.IBSCBS.valores.trib.gIBSCBS;
						    var destGIBSCBS = declaracaoServico.IBSCBS.valores.trib.gIBSCBS;

						    destGIBSCBS.CST = origGIBSCBS.CST;
						    destGIBSCBS.cClassTrib = origGIBSCBS.cClassTrib;
						    destGIBSCBS.cCredPres = origGIBSCBS.cCredPres;

						    // gTribRegular
						    if (origGIBSCBS.gTribRegular != null)
						    {
						        // gTribRegular is created on the destination before its fields are set.
						        destGIBSCBS.gTribRegular = new nfse_webiss2_sinc_rtc.TCRTCInfoTributosTribRegular();
						        destGIBSCBS.gTribRegular.CSTReg = origGIBSCBS.gTribRegular.CSTReg;
						        destGIBSCBS.gTribRegular.cClassTribReg = origGIBSCBS.gTribRegular.cClassTribReg;
						    }

						    // gDif
						    if (origGIBSCBS.gDif != null)
						    {
						        destGIBSCBS.gDif = new nfse_webiss2_sinc_rtc.TCRTCInfoTributosDif();
						        // Deferral percentages are sent as text with two decimals under
						        // the invariant culture. For example, 5 becomes "5.00".
						        destGIBSCBS.gDif.pDifUF = origGIBSCBS.gDif.pDifUF.ToString("F2", CultureInfo.InvariantCulture);
						        destGIBSCBS.gDif.pDifMun = origGIBSCBS.gDif.pDifMun.ToString("F2", CultureInfo.InvariantCulture);
						        destGIBSCBS.gDif.pDifCBS = origGIBSCBS.gDif.pDifCBS.ToString("F2", CultureInfo.InvariantCulture);
						    }
						}
					}
					
					// finNFSe gets the same Item0 already set when the group was created. indFinal
					// follows the indDest rule: "0" gives Item0, and anything else gives Item1.
					declaracaoServico.IBSCBS.finNFSe = nfse_webiss2_sinc_rtc.TSRTCFinNFSe.Item0;
					declaracaoServico.IBSCBS.indFinal = (origDecServico.IBSCBS.indFinal.ToString() == "0") ? nfse_webiss2_sinc_rtc.TSRTCIndFinal.Item0 : nfse_webiss2_sinc_rtc.TSRTCIndFinal.Item1;	
					declaracaoServico.IBSCBS.cIndOp = origDecServico.IBSCBS.cIndOp;
					
					// These lines read valores.trib.gIBSCBS without the checks used above.
					// Whenever IBSCBS is present, the source must carry that path, or this throws.
					dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.valores.trib.gIBSCBS.CST = origDecServico.IBSCBS.valores.trib.gIBSCBS.CST;
					dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.valores.trib.gIBSCBS.cClassTrib = origDecServico.IBSCBS.valores.trib.gIBSCBS.cClassTrib;
				}
				// The RPS's own municipality of incidence wins, then the first lot complement. If
				// both are zero, the field stays 0. Only the Exigibilidade rule below sets
				// MunicipioIncidenciaSpecified. The chosen value still feeds
				// incidenciaOutroMunicipio further down.
				if (origDadosServico.MunicipioIncidencia > 0)
				{
					declaracaoServico.Servico.MunicipioIncidencia = origDadosServico.MunicipioIncidencia;
				}
				else if (envio.ComplementoServicos[0].Servico.MunicipioIncidencia > 0)
				{				
					declaracaoServico.Servico.MunicipioIncidencia = envio.ComplementoServicos[0].Servico.MunicipioIncidencia;
				}

				//1 - Exigível, 6 - Suspensa por Decisão Judicial, 7 - Suspensa por Procedimento Administrativo
				if (origDadosServico.ExigibilidadeISS == 1 || origDadosServico.ExigibilidadeISS == 6 || origDadosServico.ExigibilidadeISS == 7)
				{
					// For these codes, the incidence municipality is forced to the service
					// municipality, overriding the choice above. incidenciaOutroMunicipio is then
					// always false.
					declaracaoServico.Servico.MunicipioIncidenciaSpecified = true;
					declaracaoServico.Servico.MunicipioIncidencia = origDadosServico.CodigoMunicipio;
				}

				if (origDecServico.RegimeEspecialTributacaoSpecified)
				{
					declaracaoServico.RegimeEspecialTributacaoSpecified = origDecServico.RegimeEspecialTributacaoSpecified;
					declaracaoServico.RegimeEspecialTributacao = origDecServico.RegimeEspecialTributacao;
				}
								
				declaracaoServico.OptanteSimplesNacional = origDecServico.OptanteSimplesNacional;
				declaracaoServico.IncentivoFiscal = origDecServico.IncentivoFiscal;				
				
				rps.Status = origRps.Status;
				if (origRps.RpsSubstituido != null)
				{
					rps.RpsSubstituido = new nfse_webiss2_sinc_rtc.tcIdentificacaoRps();
					rps.RpsSubstituido.Numero = origRps.RpsSubstituido.Numero;
					rps.RpsSubstituido.Serie = origRps.RpsSubstituido.Serie;
					rps.RpsSubstituido.Tipo = origRps.RpsSubstituido.Tipo;
				}
				
				dadosServicoDest.Valores = new nfse_webiss2_sinc_rtc.tcValoresDeclaracaoServico();
				
				valoresServico = dadosServicoDest.Valores;
				origValoresDeclaracao = origDadosServico.Valores;
				// Each amount is rounded to two places by formatting with "n2" and parsing back.
				// Both steps use the current culture, so group separators round-trip. For example,
				// 1234.567 becomes 1234.57.
				valoresServico.ValorServicos = Convert.ToDecimal(origValoresDeclaracao.ValorServicos.ToString("n2"));
				valoresServico.ValorDeducoes = Convert.ToDecimal(origValoresDeclaracao.ValorDeducoes.ToString("n2"));
				valoresServico.ValorDeducoesSpecified = true;
				valoresServico.ValorPis = Convert.ToDecimal(origValoresDeclaracao.ValorPis.ToString("n2"));
				valoresServico.ValorPisSpecified = true;
				valoresServico.ValorCofins = Convert.ToDecimal(origValoresDeclaracao.ValorCofins.ToString("n2"));
				valoresServico.ValorCofinsSpecified = true;
				valoresServico.ValorInss = Convert.ToDecimal(origValoresDeclaracao.ValorInss.ToString("n2"));
				valoresServico.ValorInssSpecified = true;
				valoresServico.ValorIr = Convert.ToDecimal(origValoresDeclaracao.ValorIr.ToString("n2"));
				valoresServico.ValorIrSpecified = true;
				valoresServico.ValorCsll = Convert.ToDecimal(origValoresDeclaracao.ValorCsll.ToString("n2"));
				valoresServico.ValorCsllSpecified = true;

				// PIS and COFINS are zeroed and left unserialized unless DeveReterPisCofins, which
				// looks at tpRetPisCofins and the buyer, says to withhold.
				if (!DeveReterPisCofins(origDecServico))
				{
					valoresServico.ValorPis = 0.00m;
					valoresServico.ValorPisSpecified = false;
					valoresServico.ValorCofins = 0.00m;
					valoresServico.ValorCofinsSpecified = false;
				}

				dadosServicoDest.IssRetido = origDadosServico.IssRetido;	
				// A withheld ISS always names responsible party 1, and sends the flag that makes
				// it serialized.
				if (origDadosServico.IssRetido == 1)
				{
					dadosServicoDest.ResponsavelRetencaoSpecified = true;
					dadosServicoDest.ResponsavelRetencao = 1;
				}

				// The ISS informed, or the one computed below, is what the final rule sends.
				decimal valorIssInformado = origValoresDeclaracao.ValorIss;
				// Optante do Simples no município 5103403 sem ISS informado: calcula o ISS
				if (declaracaoServico.OptanteSimplesNacional == 1 && envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio == 5103403 && origDecServico.Servico.Valores.ValorIss == 0)
				{
					// The base is services minus deductions and both discounts, times Aliquota
					// read as a percentage. For example, 1000 minus 100 deductions at rate 2 gives
					// 900 times 2 over 100, or 18.00. That value also becomes valorIssInformado
					// for the final rule.
					valoresServico.ValorIss = Convert.ToDecimal(((origValoresDeclaracao.ValorServicos - origValoresDeclaracao.ValorDeducoes - origValoresDeclaracao.DescontoIncondicionado - origValoresDeclaracao.DescontoCondicionado) * origValoresDeclaracao.Aliquota / 100).ToString("n2"));
					valorIssInformado = valoresServico.ValorIss;
					valoresServico.ValorIssSpecified = true;
				}
				else
				{
					// In every other case, the informed ISS is rounded the same way and keeps its
					// own Specified flag until the withholding and final rules below.
					valoresServico.ValorIss = Convert.ToDecimal(origValoresDeclaracao.ValorIss.ToString("n2"));
					valoresServico.ValorIssSpecified = origValoresDeclaracao.ValorIssSpecified;
				}

				// Other withholdings are always sent, even when zero. The rate and its Specified
				// flag are copied from the source as they are.
				valoresServico.OutrasRetencoes = Convert.ToDecimal(origValoresDeclaracao.OutrasRetencoes.ToString("n2"));
				valoresServico.OutrasRetencoesSpecified = true;
				valoresServico.Aliquota = origValoresDeclaracao.Aliquota;
				valoresServico.AliquotaSpecified = origValoresDeclaracao.AliquotaSpecified;

				// A withheld ISS is cleared here. The final rule may send valorIssInformado again.
				if (origDadosServico.IssRetido == 1)
				{
					valoresServico.ValorIss = 0.00m;
					valoresServico.ValorIssSpecified = false;
				}
				else
				{
					// ISS that is not withheld is rounded again and always marked Specified. The
					// final rule still decides whether it stays.
					valoresServico.ValorIss = Convert.ToDecimal(valoresServico.ValorIss.ToString("n2"));
					valoresServico.ValorIssSpecified = true;
				}

				valoresServico.DescontoCondicionado = Convert.ToDecimal(origValoresDeclaracao.DescontoCondicionado.ToString("n2"));
				valoresServico.DescontoCondicionadoSpecified = true;
				valoresServico.DescontoIncondicionado = Convert.ToDecimal(origValoresDeclaracao.DescontoIncondicionado.ToString("n2"));
				valoresServico.DescontoIncondicionadoSpecified = true;

				// The flags below are read from the source and from the incidence municipality
				// chosen above. The final rule decides whether the rate and ISS go out at all.
				bool optanteSimples = origDecServico.OptanteSimplesNacional == 1;
				bool issRetido = origDadosServico.IssRetido == 1;
				// This compares the incidence municipality set above with the service
				// municipality. When incidence stayed 0 and the service municipality is not 0, the
				// two differ and the rate and ISS are sent.
				bool incidenciaOutroMunicipio = dadosServicoDest.MunicipioIncidencia != origDadosServico.CodigoMunicipio;
				// Example: a Simples provider with ISS withheld and 18.00 informed has its ISS
				// cleared by the withholding step and restored here to 18.00. A regular provider,
				// without withholding and with incidence in the service municipality, sends
				// neither the rate nor the ISS. Math.Round rounds half to even, so 2.345 gives
				// 2.34.
				if ((optanteSimples && issRetido) || incidenciaOutroMunicipio)
				{
					valoresServico.Aliquota = origValoresDeclaracao.Aliquota;
					// The rate keeps the Specified flag set by the earlier steps. The value is sent
					// even when the withheld step above cleared it.
					valoresServico.ValorIss = Math.Round(valorIssInformado, 2);
					valoresServico.ValorIssSpecified = true;
				}
				else
				{
					valoresServico.Aliquota = 0.00m;
					valoresServico.AliquotaSpecified = false;
					valoresServico.ValorIss = 0.00m;
					valoresServico.ValorIssSpecified = false;
				}
			
				// Service codes, description and municipality are copied unchanged. The NBS code
				// is sent only when it has text.
				dadosServicoDest.ItemListaServico = origDadosServico.ItemListaServico;
				dadosServicoDest.CodigoCnaeSpecified = origDadosServico.CodigoCnaeSpecified;
				dadosServicoDest.CodigoCnae = origDadosServico.CodigoCnae;
				dadosServicoDest.CodigoTributacaoMunicipio = origDadosServico.CodigoTributacaoMunicipio;

				// NBS opcional
				if (!string.IsNullOrEmpty(origDadosServico.CodigoNbs))
				{
				    dadosServicoDest.CodigoNbs = origDadosServico.CodigoNbs;
				}
				
				dadosServicoDest.Discriminacao = origDadosServico.Discriminacao;
				dadosServicoDest.CodigoMunicipio = origDadosServico.CodigoMunicipio;
				
				dadosPrestDest.CpfCnpj = new nfse_webiss2_sinc_rtc.tcCpfCnpj();
				// The provider's CPF or CNPJ comes from the lot header, while its municipal
				// registration comes from each RPS's own Prestador.
				dadosPrestDest.CpfCnpj.ItemElementName = (orig.LoteRps.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj) ? nfse_webiss2_sinc_rtc.ItemChoiceType.Cnpj : nfse_webiss2_sinc_rtc.ItemChoiceType.Cpf;
				dadosPrestDest.CpfCnpj.Item = orig.LoteRps.CpfCnpj.Item;
				dadosPrestDest.InscricaoMunicipal = origDecServico.Prestador.InscricaoMunicipal;
				
				if (origDecServico.Tomador != null)
				{
	                // The buyer block is built only when the source has a Tomador. Without one,
	                // the declaration goes out with no Tomador.
	                string estrangeiro = "N";

	                // A buyer without Endereco is not foreign. With Endereco, Uf must be present or
	                // this throws. "EX" marks a foreign buyer.
	                if (origDecServico.Tomador.Endereco != null && origDecServico.Tomador.Endereco.Uf.ToUpper().Equals("EX"))
	                {
	                    estrangeiro = "S";
	                    Log.WriteLine("Tomador estrangeiro");
	                }

	                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Tomador = new nfse_webiss2_sinc_rtc.tcDadosTomador();
	                nfse_webiss2_sinc_rtc.tcDadosTomador tomadorDest = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Tomador;

	                tcDadosTomador tomadorOrig = origDecServico.Tomador;
	                // A foreign buyer gets no IdentificacaoTomador at all. A domestic buyer gets
	                // its document, and gets its municipal registration only as described below.
	                if (estrangeiro.Equals("N"))
	                {
	                    if (tomadorOrig.IdentificacaoTomador != null)
	                    {
	                        tomadorDest.IdentificacaoTomador = new nfse_webiss2_sinc_rtc.tcIdentificacaoTomador();

	                        if (tomadorOrig.IdentificacaoTomador.CpfCnpj != null)
	                        {
	                            tomadorDest.IdentificacaoTomador.CpfCnpj = new nfse_webiss2_sinc_rtc.tcCpfCnpj();
	                            tomadorDest.IdentificacaoTomador.CpfCnpj.ItemElementName = (tomadorOrig.IdentificacaoTomador.CpfCnpj.ItemElementName == ItemChoiceType.Cpf) ? nfse_webiss2_sinc_rtc.ItemChoiceType.Cpf : nfse_webiss2_sinc_rtc.ItemChoiceType.Cnpj;
	                            tomadorDest.IdentificacaoTomador.CpfCnpj.Item = tomadorOrig.IdentificacaoTomador.CpfCnpj.Item;
	                        }

	                        // The buyer's municipal registration is sent only when the buyer's
	                        // address municipality equals the provider's, as given in
	                        // ComplementoLote. A buyer without an address never gets it.
	                        if ((tomadorOrig.Endereco != null) && envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio == tomadorOrig.Endereco.CodigoMunicipio)
	                            tomadorDest.IdentificacaoTomador.InscricaoMunicipal = tomadorOrig.IdentificacaoTomador.InscricaoMunicipal;
	                    }
	                }

	                // Name, address and contact are copied for both kinds of buyer. Address fields
	                // that are null are skipped.
	                tomadorDest.RazaoSocial = tomadorOrig.RazaoSocial;

	                if (tomadorOrig.Endereco != null)
	                {
	                    tomadorDest.Endereco = new nfse_webiss2_sinc_rtc.tcEndereco();
	                    if (tomadorOrig.Endereco.Endereco != null) tomadorDest.Endereco.Endereco = tomadorOrig.Endereco.Endereco;
	                    if (tomadorOrig.Endereco.Numero != null) tomadorDest.Endereco.Numero = tomadorOrig.Endereco.Numero;
	                    if (tomadorOrig.Endereco.Complemento != null) tomadorDest.Endereco.Complemento = tomadorOrig.Endereco.Complemento;
	                    if (tomadorOrig.Endereco.Bairro != null) tomadorDest.Endereco.Bairro = tomadorOrig.Endereco.Bairro;
	                    tomadorDest.Endereco.CodigoMunicipioSpecified = tomadorOrig.Endereco.CodigoMunicipioSpecified;
	                    tomadorDest.Endereco.CodigoMunicipio = tomadorOrig.Endereco.CodigoMunicipio;
	                    if (tomadorOrig.Endereco.Uf != null) tomadorDest.Endereco.Uf = tomadorOrig.Endereco.Uf;
	                    if (tomadorOrig.Endereco.Cep != null) tomadorDest.Endereco.Cep = tomadorOrig.Endereco.Cep;
	                }

	                if (tomadorOrig.Contato != null)
	                {
	                    tomadorDest.Contato = new nfse_webiss2_sinc_rtc.tcContato();
	                    tomadorDest.Contato.Telefone = tomadorOrig.Contato.Telefone;
	                    tomadorDest.Contato.Email = tomadorOrig.Contato.Email;
	                }

	                // A foreign buyer always has an address, because the "EX" test requires one,
	                // and that address was copied above. Here, name, municipality, UF, street and
	                // district are overwritten with fixed values and the CEP is cleared.
	                if (estrangeiro.Equals("S"))
	                {
	                    try
	                    {
	                        tomadorDest.RazaoSocial = "TOMADOR EXTERIOR";

	                        tomadorDest.Endereco.CodigoMunicipioSpecified = true;
	                        tomadorDest.Endereco.CodigoMunicipio = 9999999;
	                        tomadorDest.Endereco.Cep = null;
	                        tomadorDest.Endereco.Uf = "EX";
	                        tomadorDest.Endereco.Endereco = "EXTERIOR";
	                        tomadorDest.Endereco.Bairro = "EXTERIOR";
	                        // The country code is padded to four digits. For example, 105 gives
	                        // "0105". A failure here is only logged, and the overrides already
	                        // applied stay in place.
	                        tomadorDest.Endereco.CodigoPais = tomadorOrig.Endereco.CodigoPais.ToString("D4");
	                    }
	                    catch (Exception ex)
	                    {
	                        Log.WriteLine("Erro ao preencher dados Tomador estrangeiro: " + ex.Message);
	                    }
	                }
				}
			}
						
			return dest;
		}	
		
		/// <summary>
		/// Maps the recipient document type. CNPJ, CPF and NIF map to their matching members, and
		/// any other value, null included, becomes cNaoNIF.
		/// </summary>
		private nfse_webiss2_sinc_rtc.ItemChoiceType1 MapeiaDocumento(tcTipoDocumentoIdentificacao tipoDocumento) {
			if (tipoDocumento == tcTipoDocumentoIdentificacao.CNPJ) return nfse_webiss2_sinc_rtc.ItemChoiceType1.CNPJ;
			else if (tipoDocumento == tcTipoDocumentoIdentificacao.CPF) return nfse_webiss2_sinc_rtc.ItemChoiceType1.CPF;
			else if (tipoDocumento == tcTipoDocumentoIdentificacao.NIF) return nfse_webiss2_sinc_rtc.ItemChoiceType1.NIF;
			else return nfse_webiss2_sinc_rtc.ItemChoiceType1.cNaoNIF;
		}
	
		/// <summary>
		/// Maps the operation type text "1" to "5" onto the matching enum member. null, empty or
		/// any other text returns valorPadrao, because a switch on a null string goes to default.
		/// </summary>
		private nfse_webiss2_sinc_rtc.TSRTCTpOper RetornaTipoOperacao(string tipoOperacao, nfse_webiss2_sinc_rtc.TSRTCTpOper valorPadrao)
		{
			switch (tipoOperacao)
			{
				case "1":
					return nfse_webiss2_sinc_rtc.TSRTCTpOper.Item1;
				case "2":
					return nfse_webiss2_sinc_rtc.TSRTCTpOper.Item2;
				case "3":
					return nfse_webiss2_sinc_rtc.TSRTCTpOper.Item3;
				case "4":
					return nfse_webiss2_sinc_rtc.TSRTCTpOper.Item4;
				case "5":
					return nfse_webiss2_sinc_rtc.TSRTCTpOper.Item5;
				default:
					return valorPadrao;
			}
		}
		
		/// <summary>
		/// Maps the government-entity type text "1" to "4". Anything else, null included, returns
		/// valorPadrao.
		/// </summary>
		private nfse_webiss2_sinc_rtc.TSRTCTpEnteGov RetornaTipoEnteGov(string tipoEnteGov, nfse_webiss2_sinc_rtc.TSRTCTpEnteGov valorPadrao)
		{
			switch (tipoEnteGov)
			{
				case "1":
					return nfse_webiss2_sinc_rtc.TSRTCTpEnteGov.Item1;
				case "2":
					return nfse_webiss2_sinc_rtc.TSRTCTpEnteGov.Item2;
				case "3":
					return nfse_webiss2_sinc_rtc.TSRTCTpEnteGov.Item3;
				case "4":
					return nfse_webiss2_sinc_rtc.TSRTCTpEnteGov.Item4;
				default:
					return valorPadrao;
			}
		}

		/// <summary>
		/// Copies lot messages, each with its RPS identity, code and text. Null or empty source
		/// messages leave dest.MensagemRetorno unset, and every source message must carry
		/// IdentificacaoRps.
		/// </summary>
		private void ConverteListaMensagemRetornoLote(nfse_webiss2_sinc_rtc.ListaMensagemRetornoLote orig, nfsetipos.ListaMensagemRetornoLote dest)
		{
			if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0) return;				
			
			dest.MensagemRetorno = new tcMensagemRetornoLote[orig.MensagemRetorno.Length];

			for (int i = 0; i < orig.MensagemRetorno.Length; i++)
			{
				dest.MensagemRetorno[i] = new tcMensagemRetornoLote();

				dest.MensagemRetorno[i].IdentificacaoRps = new tcIdentificacaoRps();
				dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
				dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
				dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;
				dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
				dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;				
			}
		}

		/// <summary>
		/// Chooses the answer by the runtime type of orig.Item, so a null Item throws. A message
		/// array is parsed from the psXml text, not from orig, and can set Situacao to 2. A lot
		/// message list is copied as is. An invoice list keeps only its first CompNfse, marked
		/// versao 2.00.
		/// </summary>
		public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfsetipos.ConsultarNfseRpsResposta orig, string psXml)
		{
			nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();

			sbyte piSituacao = 0;

			// Situacao stays 0 unless the XML parse finds an E178 code, which sets it to 2.
			if (orig.Item.GetType() == typeof(nfse_webiss2_sinc_rtc.tcMensagemRetorno[]))
			{
				dest.Item = new nfsetipos.ListaMensagemRetorno();
				ConverteListaMensagemRetorno(psXml, (nfsetipos.ListaMensagemRetorno)dest.Item, ref piSituacao);
				dest.Situacao = piSituacao;
			}

			// The two type tests are separate ifs. The types differ, so at most one branch assigns
			// Item.
			if (orig.Item.GetType() == typeof(nfse_webiss2_sinc_rtc.ListaMensagemRetornoLote))
			{
				dest.Item = new nfsetipos.ListaMensagemRetornoLote();
				ConverteListaMensagemRetornoLote((nfse_webiss2_sinc_rtc.ListaMensagemRetornoLote)orig.Item, (nfsetipos.ListaMensagemRetornoLote)dest.Item);
			}
			else if (orig.Item.GetType() == typeof(nfse_webiss2_sinc_rtc.ConsultarLoteRpsRespostaListaNfse))
			{
				dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
				
				// Only CompNfse[0] of the provider list is converted. ConverteNfse also stores its
				// raw number in gsNumeroNota.
				nfsetipos.tcCompNfse[] CompNfse = new nfsetipos.tcCompNfse[1];
				CompNfse[0] = new nfsetipos.tcCompNfse();
				nfse_webiss2_sinc_rtc.ConsultarLoteRpsRespostaListaNfse origConsultarLote = (nfse_webiss2_sinc_rtc.ConsultarLoteRpsRespostaListaNfse)orig.Item;
				
				CompNfse[0].Nfse = new nfsetipos.tcNfse();
				CompNfse[0].Nfse.versao = "2.00";
				CompNfse[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
				
				nfse_webiss2_sinc_rtc.tcInfNfse nfseOrig = origConsultarLote.CompNfse[0].Nfse.InfNfse;
				nfsetipos.tcInfNfse nfseDest = CompNfse[0].Nfse.InfNfse;
				ConverteNfse(nfseOrig, nfseDest);
				
				((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = CompNfse;
				
			}

			return dest;
		}

		/// <summary>
		/// Maps provider identity and RPS number, series and type into the provider's RPS query. A
		/// document choice other than Cnpj is sent as Cpf.
		/// </summary>
		public nfse_webiss2_sinc_rtc.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.ConsultarNfseRpsEnvio orig)
		{
			nfse_webiss2_sinc_rtc.ConsultarNfseRpsEnvio dest = new nfse_webiss2_sinc_rtc.ConsultarNfseRpsEnvio();
			
			dest.Prestador = new nfse_webiss2_sinc_rtc.tcIdentificacaoPrestador();
			dest.Prestador.CpfCnpj = new nfse_webiss2_sinc_rtc.tcCpfCnpj();
			dest.Prestador.CpfCnpj.ItemElementName = (orig.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? nfse_webiss2_sinc_rtc.ItemChoiceType.Cnpj : nfse_webiss2_sinc_rtc.ItemChoiceType.Cpf;
			dest.Prestador.CpfCnpj.Item = orig.Prestador.CpfCnpj.Item;
			dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;

			dest.IdentificacaoRps = new nfse_webiss2_sinc_rtc.tcIdentificacaoRps();
			dest.IdentificacaoRps.Numero = orig.IdentificacaoRps.Numero;
			dest.IdentificacaoRps.Serie = orig.IdentificacaoRps.Serie;
			dest.IdentificacaoRps.Tipo = orig.IdentificacaoRps.Tipo;
			
			return dest;
		}

		/// <summary>
		/// A message list is copied. A single CompNfse is converted through ConverteNfse, which
		/// also sets gsNumeroNota. Any other Item type leaves dest.Item null.
		/// </summary>
		public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_webiss2_sinc_rtc.ConsultarNfseRpsResposta orig)
		{
			nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();

			if (orig.Item.GetType() == typeof(nfse_webiss2_sinc_rtc.ListaMensagemRetorno))
			{
				dest.Item = new nfsetipos.ListaMensagemRetorno();
				ConverteListaMensagemRetorno((nfse_webiss2_sinc_rtc.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
			}

			// The second test runs even after a message list was copied, but the two types cannot
			// both match.
			if (orig.Item.GetType() == typeof(nfse_webiss2_sinc_rtc.tcCompNfse))
			{
				nfsetipos.tcCompNfse newCompNfse = new nfsetipos.tcCompNfse();
				newCompNfse.Nfse = new nfsetipos.tcNfse();
				newCompNfse.Nfse.InfNfse = new nfsetipos.tcInfNfse();

				nfse_webiss2_sinc_rtc.tcInfNfse OrigInfNfse = ((nfse_webiss2_sinc_rtc.tcCompNfse)orig.Item).Nfse.InfNfse;
				nfsetipos.tcInfNfse DestInfNfse = newCompNfse.Nfse.InfNfse;
				ConverteNfse(OrigInfNfse, DestInfNfse);
				dest.Item = newCompNfse;
			}
			
			return dest;
		}
		
		/// <summary>
		/// Maps provider identity, the number range and the page into the provider's range query. A
		/// document choice other than Cnpj becomes Cpf.
		/// </summary>
		public nfse_webiss2_sinc_rtc.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(nfsetipos.ConsultarNfseFaixaEnvio orig)
		{
			nfse_webiss2_sinc_rtc.ConsultarNfseFaixaEnvio dest = new nfse_webiss2_sinc_rtc.ConsultarNfseFaixaEnvio();
			
			dest.Prestador = new nfse_webiss2_sinc_rtc.tcIdentificacaoPrestador();
			dest.Prestador.CpfCnpj = new nfse_webiss2_sinc_rtc.tcCpfCnpj();
			dest.Prestador.CpfCnpj.ItemElementName = (orig.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? nfse_webiss2_sinc_rtc.ItemChoiceType.Cnpj : nfse_webiss2_sinc_rtc.ItemChoiceType.Cpf;
			dest.Prestador.CpfCnpj.Item = orig.Prestador.CpfCnpj.Item;
			dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
			dest.Faixa = new nfse_webiss2_sinc_rtc.ConsultarNfseFaixaEnvioFaixa();
			dest.Faixa.NumeroNfseInicial = orig.Faixa.NumeroNfseInicial;
			dest.Faixa.NumeroNfseFinal = orig.Faixa.NumeroNfseFinal;
			dest.Pagina = orig.Pagina;
			
			return dest;
		}
		

		/// <summary>
		/// A message list is copied. An invoice list keeps only its first CompNfse, marked versao
		/// 2.00. Any other type leaves dest.Item null.
		/// </summary>
		public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(nfse_webiss2_sinc_rtc.ConsultarNfseFaixaResposta orig)
		{
			nfsetipos.ConsultarNfseFaixaResposta dest = new nfsetipos.ConsultarNfseFaixaResposta();

			if (orig.Item.GetType() == typeof(nfse_webiss2_sinc_rtc.ListaMensagemRetorno))
			{
				dest.Item = new nfsetipos.ListaMensagemRetorno();
				ConverteListaMensagemRetorno((nfse_webiss2_sinc_rtc.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
			}
			else if (orig.Item.GetType() == typeof(nfse_webiss2_sinc_rtc.ConsultarNfseFaixaRespostaListaNfse))
			{
				dest.Item = new nfsetipos.ConsultarNfseFaixaRespostaListaNfse();
				
				nfsetipos.tcCompNfse[] CompNfse = new nfsetipos.tcCompNfse[1];
				CompNfse[0] = new nfsetipos.tcCompNfse();
				nfse_webiss2_sinc_rtc.ConsultarNfseFaixaRespostaListaNfse origConsultarFaixa = (nfse_webiss2_sinc_rtc.ConsultarNfseFaixaRespostaListaNfse)orig.Item;
				
				CompNfse[0].Nfse = new nfsetipos.tcNfse();
				CompNfse[0].Nfse.versao = "2.00";
				CompNfse[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
				
				nfse_webiss2_sinc_rtc.tcInfNfse nfseOrig = origConsultarFaixa.CompNfse[0].Nfse.InfNfse;
				nfsetipos.tcInfNfse nfseDest = CompNfse[0].Nfse.InfNfse;
				ConverteNfse(nfseOrig, nfseDest);

				((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)dest.Item).CompNfse = CompNfse;
			}
			
			return dest;
		}

		/// <summary>
		/// Maps the cancellation request. The invoice number passes through
		/// NumeroNotaPadraoNacionalCancelamento, and the cancellation code is always marked
		/// Specified so that it is serialized.
		/// </summary>
		public nfse_webiss2_sinc_rtc.CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.CancelarNfseEnvio orig)
		{
			nfse_webiss2_sinc_rtc.CancelarNfseEnvio dest = new nfse_webiss2_sinc_rtc.CancelarNfseEnvio();
			
			dest.Pedido = new nfse_webiss2_sinc_rtc.tcPedidoCancelamento();
			dest.Pedido.InfPedidoCancelamento = new nfse_webiss2_sinc_rtc.tcInfPedidoCancelamento();
			dest.Pedido.InfPedidoCancelamento.Id = orig.Pedido.InfPedidoCancelamento.Id;

			dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_webiss2_sinc_rtc.tcIdentificacaoNfse();
			dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_webiss2_sinc_rtc.tcCpfCnpj();
			dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = (orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? nfse_webiss2_sinc_rtc.ItemChoiceType.Cnpj : nfse_webiss2_sinc_rtc.ItemChoiceType.Cpf;
			dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
			dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
			// 15-character numbers are shortened to a 13-character form, and any other length is
			// sent as given.
			dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = NumeroNotaPadraoNacionalCancelamento(orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
			
			dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
			dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.Pedido.InfPedidoCancelamento.CodigoCancelamento;
			dest.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
			
			return dest;
		}
		
		/// <summary>
		/// A message list is copied. A cancellation return becomes one NfseCancelamento, versao
		/// 2.00. When the provider returns no NfseCancelamento, dest comes back with a null Item.
		/// </summary>
		public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfse_webiss2_sinc_rtc.CancelarNfseResposta orig)
		{
			nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();

			if (orig.Item.GetType() == typeof(nfse_webiss2_sinc_rtc.ListaMensagemRetorno))
			{
				dest.Item = new nfsetipos.ListaMensagemRetorno();
				ConverteListaMensagemRetorno((nfse_webiss2_sinc_rtc.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
			}
			
			if (orig.Item.GetType() == typeof(nfse_webiss2_sinc_rtc.tcRetCancelamento))
			{
				nfse_webiss2_sinc_rtc.tcRetCancelamento cancelamentoOrig = (nfse_webiss2_sinc_rtc.tcRetCancelamento)orig.Item;
				// The confirmation is read without a null check, so a cancellation with no
				// Confirmacao throws. Only the request part is optional.
				if (cancelamentoOrig.NfseCancelamento == null) return dest;
				
				RetCancelamento dRetCanc = new RetCancelamento();
				dRetCanc.NfseCancelamento = new tcCancelamentoNfse[1];
				dRetCanc.NfseCancelamento[0] = new tcCancelamentoNfse();
				dRetCanc.NfseCancelamento[0].versao = "2.00";
				
				tcConfirmacaoCancelamento destConfCanc = new tcConfirmacaoCancelamento();
				
				nfse_webiss2_sinc_rtc.tcCancelamentoNfse nfseOrig = cancelamentoOrig.NfseCancelamento;
				
				nfse_webiss2_sinc_rtc.tcConfirmacaoCancelamento confirm = nfseOrig.Confirmacao;

				if (confirm.Pedido != null && confirm.Pedido.InfPedidoCancelamento != null)
				{
					destConfCanc.Pedido = new tcPedidoCancelamento();
					destConfCanc.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento();
					tcInfPedidoCancelamento destInf = destConfCanc.Pedido.InfPedidoCancelamento;
					nfse_webiss2_sinc_rtc.tcInfPedidoCancelamento origInf = confirm.Pedido.InfPedidoCancelamento;
					destInf.Id = origInf.Id;
					destInf.CodigoCancelamento = origInf.CodigoCancelamento;
					destInf.CodigoCancelamentoSpecified = true;

					if (origInf.IdentificacaoNfse != null)
					{
						destInf.IdentificacaoNfse = new tcIdentificacaoNfse();
						if (origInf.IdentificacaoNfse.CpfCnpj != null)
						{
							destInf.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj();
							// The document is always written as a CNPJ, whatever its kind in the
							// provider reply.
							destInf.IdentificacaoNfse.CpfCnpj.ItemElementName = ItemChoiceType.Cnpj;
							destInf.IdentificacaoNfse.CpfCnpj.Item = origInf.IdentificacaoNfse.CpfCnpj.Item;
						}
						destInf.IdentificacaoNfse.InscricaoMunicipal = origInf.IdentificacaoNfse.InscricaoMunicipal;
						destInf.IdentificacaoNfse.CodigoMunicipio = origInf.IdentificacaoNfse.CodigoMunicipio;
						destInf.IdentificacaoNfse.Numero = origInf.IdentificacaoNfse.Numero;
					}
				}
				// The confirmation date and time are copied even when the request part was absent.
				destConfCanc.DataHora = confirm.DataHora;
				
				dRetCanc.NfseCancelamento[0].Confirmacao = destConfCanc;
				dest.Item = dRetCanc;
			}
			
			return dest;
		}
		
		/// <summary>
		/// Copies messages field by field. Situacao becomes 2 only when the first message's code is
		/// E178. Codes in later positions are ignored.
		/// </summary>
		private void ConverteListaMensagemRetorno(nfse_webiss2_sinc_rtc.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest, ref sbyte piSituacao)
		{
			if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0) return;				

			dest.MensagemRetorno = new tcMensagemRetorno[orig.MensagemRetorno.Length];

			if (orig.MensagemRetorno.Length > 0)
			{
				for (int i = 0; i < orig.MensagemRetorno.Length; i++)
				{
					dest.MensagemRetorno[i] = new tcMensagemRetorno();
					dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
					dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
					dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
				}

				// Only position 0 is checked, unlike the XML overload, which looks at every
				// message.
				if (dest.MensagemRetorno[0].Codigo == "E178")
				{
					piSituacao = 2;
				}
			}
		}
		
		/// <summary>
		/// Parses raw reply XML and sizes the output by the number of MensagemRetorno elements,
		/// matched in any namespace. An E178 code anywhere sets Situacao 2.
		/// </summary>
		private void ConverteListaMensagemRetorno(string psXmlResp, nfsetipos.ListaMensagemRetorno dest, ref sbyte piSituacao)
		{
			XmlDocument xmlDoc;
			xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(psXmlResp);
			
			XmlNodeList lstMensagens = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");						
			dest.MensagemRetorno = new tcMensagemRetorno[lstMensagens.Count];

			if (psXmlResp != null)
			{
				for (int i = 0; i < lstMensagens.Count; i++)
				{								
					XmlNode item = lstMensagens[i];
					string codRetorno = "";
					foreach(XmlNode node in item.ChildNodes)
					{
						if (node.LocalName.Equals("Codigo"))
						{
							// The entry is created when the Codigo child is met, so Codigo must
							// come before Mensagem and Correcao. An earlier Mensagem or Correcao
							// finds a null entry and throws.
							dest.MensagemRetorno[i] = new tcMensagemRetorno();							
							dest.MensagemRetorno[i].Codigo = node.InnerText;
							codRetorno = node.InnerText;
							if (codRetorno == "E178") 
							{
								piSituacao = 2;
							}
						}
						if (node.LocalName.Equals("Mensagem"))
						{
							dest.MensagemRetorno[i].Mensagem = node.InnerText;
						}
						if (node.LocalName.Equals("Correcao"))
						{
							// Short corrections become ".". For example, "" or "x" gives ".",
							// while "ok" is kept.
							dest.MensagemRetorno[i].Correcao = ".";
							if (node.InnerText.Length > 1) 
							{
								dest.MensagemRetorno[i].Correcao = node.InnerText;
							}
						}
					}
				}
			}			
		}

		/// <summary>
		/// Same copy as the overload with Situacao, but without changing any status.
		/// </summary>
		private void ConverteListaMensagemRetorno(nfse_webiss2_sinc_rtc.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
		{
			if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0) return;				

			dest.MensagemRetorno = new tcMensagemRetorno[orig.MensagemRetorno.Length];

			for (int i = 0; i < orig.MensagemRetorno.Length; i++)
			{
				dest.MensagemRetorno[i] = new tcMensagemRetorno();
				dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
				dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
				dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
			}
		}
		
		/// <summary>
		/// Maps one provider invoice back to generic types. Numero follows the leading-zero
		/// parameter through VerificaNumeroNfseParam, while gsNumeroNota keeps the raw number for
		/// the later save. Only the service value and the net value are carried, and most other
		/// amounts are marked unspecified so that they are not serialized.
		/// </summary>
		private void ConverteNfse(nfse_webiss2_sinc_rtc.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
		{
			nfseDest.Id = nfseOrig.Id;

			nfseDest.Numero = VerificaNumeroNfseParam(nfseOrig.PrestadorServico.IdentificacaoPrestador.CpfCnpj.Item, nfseOrig.Numero);
			// The raw provider number, not the adjusted one, is what later keys the saved XML.
			gsNumeroNota = nfseOrig.Numero;

			nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
			nfseDest.DataEmissao = nfseOrig.DataEmissao;
			nfseDest.NfseSubstituida = null;
			nfseDest.OutrasInformacoes = null;

			nfse_webiss2_sinc_rtc.tcInfDeclaracaoPrestacaoServico declaracaoServico = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
			
			// Whenever the declaration has Valores, the invoice must carry ValoresNfse too,
			// because it is read without a check. Base, rate and ISS are left unspecified.
			if (declaracaoServico.Servico != null && declaracaoServico.Servico.Valores != null)
			{
				nfseDest.ValoresNfse = new tcValoresNfse();				
				nfseDest.ValoresNfse.BaseCalculoSpecified = false;
				nfseDest.ValoresNfse.AliquotaSpecified = false;
				nfseDest.ValoresNfse.ValorIssSpecified = false;
				// Only the net invoice value is copied among the invoice totals.
				nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse;
			}
			
			nfseDest.ValorCreditoSpecified = false;
			
			if (nfseOrig.PrestadorServico != null && nfseOrig.PrestadorServico.Endereco != null)
			{
				nfseDest.EnderecoPrestadorServico = new tcEndereco();
				nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
				nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
				nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
				nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
				nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
				nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
				nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
				nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = false;
				nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep.ToString();				
			}

			if (nfseOrig.OrgaoGerador != null)
			{
				nfseDest.OrgaoGerador = new tcIdentificacaoOrgaoGerador();
				nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
				nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
			}
			
			nfseDest.DeclaracaoPrestacaoServico = new tcDeclaracaoPrestacaoServico();
			nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();
			tcInfDeclaracaoPrestacaoServico declaracaoServicoDest = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
			
			declaracaoServicoDest.Rps = new tcInfRps();
			if (declaracaoServico.Rps != null)
			{
				if (declaracaoServico.Rps.IdentificacaoRps != null)
				{
					declaracaoServicoDest.Rps.IdentificacaoRps = new tcIdentificacaoRps();
					declaracaoServicoDest.Rps.IdentificacaoRps.Numero = declaracaoServico.Rps.IdentificacaoRps.Numero;
					declaracaoServicoDest.Rps.IdentificacaoRps.Serie = declaracaoServico.Rps.IdentificacaoRps.Serie;						
					declaracaoServicoDest.Rps.IdentificacaoRps.Tipo = declaracaoServico.Rps.IdentificacaoRps.Tipo;
				}

				CultureInfo culture = CultureInfo.InvariantCulture;
				// Formatting as a day-month-year string and parsing it back drops the time of day.
				// For example, an RPS issued mid-afternoon becomes midnight of the same day. The
				// RPS status is always 1.
				declaracaoServicoDest.Rps.DataEmissao = DateTime.ParseExact(declaracaoServico.Rps.DataEmissao.ToString("dd/MM/yyyy"), "dd/MM/yyyy", culture);
				declaracaoServicoDest.Rps.Status = 1;
				declaracaoServicoDest.Rps.RpsSubstituido = null;
			}
			else
			{
				// An invoice without an RPS gets placeholder identity "0", "0" and type 1, so the
				// generic answer always has IdentificacaoRps.
				declaracaoServicoDest.Rps.IdentificacaoRps = new tcIdentificacaoRps();
				declaracaoServicoDest.Rps.IdentificacaoRps.Numero = "0";
				declaracaoServicoDest.Rps.IdentificacaoRps.Serie = "0";						
				declaracaoServicoDest.Rps.IdentificacaoRps.Tipo = 1;
			}
			declaracaoServicoDest.Competencia = declaracaoServico.Competencia;
			declaracaoServicoDest.Servico = new tcDadosServico();
			
			nfse_webiss2_sinc_rtc.tcDadosServico origDecServico = declaracaoServico.Servico;
			tcDadosServico destDecServico = declaracaoServicoDest.Servico;
			
			if (origDecServico.Valores != null)
			{
				declaracaoServicoDest.Servico.Valores = new tcValoresDeclaracaoServico();					
				nfse_webiss2_sinc_rtc.tcValoresDeclaracaoServico origValoresDeclaracao = origDecServico.Valores;
				tcValoresDeclaracaoServico valoresServico = destDecServico.Valores;
				valoresServico.ValorServicos = origValoresDeclaracao.ValorServicos;						
				// Only ValorServicos is sent. Every other amount flag is false, so those values
				// are omitted.
				valoresServico.ValorDeducoesSpecified = false;
				valoresServico.ValorPisSpecified = false;
				valoresServico.ValorCofinsSpecified = false;
				valoresServico.ValorInssSpecified = false;
				valoresServico.ValorIrSpecified = false;
				valoresServico.ValorCsllSpecified = false;
				valoresServico.OutrasRetencoesSpecified = false;
				valoresServico.ValorIssSpecified = false;
				valoresServico.AliquotaSpecified = false;
				valoresServico.DescontoIncondicionadoSpecified = false;
				valoresServico.DescontoCondicionadoSpecified = false;
				// An invoice without the IBSCBS group logs an empty cIndOp.
				Log.WriteLine("origDecServico " + (declaracaoServico.IBSCBS != null ? declaracaoServico.IBSCBS.cIndOp : ""));
				destDecServico.IssRetido = origDecServico.IssRetido;
			}
			// origDecServico is read without the null check used above, so the declaration must
			// carry Servico.
			if (origDecServico.IssRetido == 1)
			{
				destDecServico.ResponsavelRetencaoSpecified = true;
				destDecServico.ResponsavelRetencao = 1;
			}
			destDecServico.ItemListaServico = origDecServico.ItemListaServico;
			destDecServico.CodigoCnaeSpecified = origDecServico.CodigoCnaeSpecified;
			destDecServico.CodigoCnae = origDecServico.CodigoCnae;
			destDecServico.CodigoTributacaoMunicipio = origDecServico.CodigoTributacaoMunicipio;
			
			// NBS opcional
			if (!string.IsNullOrEmpty(origDecServico.CodigoNbs))
			{
			    destDecServico.CodigoNbs = origDecServico.CodigoNbs;
			}
			
			destDecServico.Discriminacao = origDecServico.Discriminacao;
			destDecServico.CodigoMunicipio = origDecServico.CodigoMunicipio;
			// The country code is always written as 1058, whatever the provider reply says.
			destDecServico.CodigoPais = "1058";
			destDecServico.ExigibilidadeISS = declaracaoServico.Servico.ExigibilidadeISS;
			destDecServico.MunicipioIncidenciaSpecified = false;

			// As in ConverteEnviarLoteRpsEnvio, for Exigibilidade 1, 6 or 7 the incidence
			// municipality is set to the service municipality. Otherwise it stays unspecified.
			if (origDecServico.ExigibilidadeISS == 1 || origDecServico.ExigibilidadeISS == 6 || origDecServico.ExigibilidadeISS == 7)
			{
				destDecServico.MunicipioIncidenciaSpecified = true;
				destDecServico.MunicipioIncidencia = origDecServico.CodigoMunicipio;
			}

			destDecServico.NumeroProcesso = null;
			
			if (nfseOrig.PrestadorServico != null)
			{
				// The provider's document is always marked as a CNPJ.
				declaracaoServicoDest.Prestador = new tcIdentificacaoPrestador();
				declaracaoServicoDest.Prestador.CpfCnpj = new tcCpfCnpj();
				declaracaoServicoDest.Prestador.CpfCnpj.ItemElementName = ItemChoiceType.Cnpj;
				declaracaoServicoDest.Prestador.CpfCnpj.Item = nfseOrig.PrestadorServico.IdentificacaoPrestador.CpfCnpj.Item;
				declaracaoServicoDest.Prestador.InscricaoMunicipal = nfseOrig.PrestadorServico.IdentificacaoPrestador.InscricaoMunicipal;
			}
			
			if (declaracaoServico.Tomador != null)
			{
				declaracaoServicoDest.Tomador = new tcDadosTomador();
				declaracaoServicoDest.Tomador.IdentificacaoTomador = new tcIdentificacaoTomador();
				declaracaoServicoDest.Tomador.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj();
				// A buyer must carry IdentificacaoTomador with CpfCnpj, because they are read
				// without checks. The CEP is converted to text, so an address without a CEP
				// throws.
				declaracaoServicoDest.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (declaracaoServico.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_webiss2_sinc_rtc.ItemChoiceType.Cnpj) ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf; 
				declaracaoServicoDest.Tomador.IdentificacaoTomador.CpfCnpj.Item = declaracaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item; 
				declaracaoServicoDest.Tomador.IdentificacaoTomador.InscricaoMunicipal = declaracaoServico.Tomador.IdentificacaoTomador.InscricaoMunicipal;
				declaracaoServicoDest.Tomador.RazaoSocial = declaracaoServico.Tomador.RazaoSocial;
				
				if (declaracaoServico.Tomador.Endereco != null)
				{
					declaracaoServicoDest.Tomador.Endereco = new tcEndereco();
					declaracaoServicoDest.Tomador.Endereco.Endereco = declaracaoServico.Tomador.Endereco.Endereco;
					declaracaoServicoDest.Tomador.Endereco.Numero = declaracaoServico.Tomador.Endereco.Numero;
					declaracaoServicoDest.Tomador.Endereco.Complemento = declaracaoServico.Tomador.Endereco.Complemento;
					declaracaoServicoDest.Tomador.Endereco.Bairro = declaracaoServico.Tomador.Endereco.Bairro;
					declaracaoServicoDest.Tomador.Endereco.CodigoMunicipioSpecified = declaracaoServico.Tomador.Endereco.CodigoMunicipioSpecified;
					declaracaoServicoDest.Tomador.Endereco.CodigoMunicipio = declaracaoServico.Tomador.Endereco.CodigoMunicipio;
					declaracaoServicoDest.Tomador.Endereco.Uf = declaracaoServico.Tomador.Endereco.Uf;
					declaracaoServicoDest.Tomador.Endereco.CodigoPaisSpecified = false;
					declaracaoServicoDest.Tomador.Endereco.Cep = declaracaoServico.Tomador.Endereco.Cep.ToString();
				}
				if (declaracaoServico.Tomador.Contato != null)
				{
					declaracaoServicoDest.Tomador.Contato = new tcContato();
					declaracaoServicoDest.Tomador.Contato.Email = declaracaoServico.Tomador.Contato.Email;
					declaracaoServicoDest.Tomador.Contato.Telefone = declaracaoServico.Tomador.Contato.Telefone;
				}
			}
			
			if (declaracaoServico.Intermediario != null)
			{
				declaracaoServicoDest.Intermediario = new tcDadosIntermediario();
				declaracaoServicoDest.Intermediario.IdentificacaoIntermediario = new tcIdentificacaoIntermediario();
				declaracaoServicoDest.Intermediario.IdentificacaoIntermediario.CpfCnpj = new tcCpfCnpj();
				declaracaoServicoDest.Intermediario.IdentificacaoIntermediario.CpfCnpj.ItemElementName = (declaracaoServico.Intermediario.IdentificacaoIntermediario.CpfCnpj.ItemElementName == nfse_webiss2_sinc_rtc.ItemChoiceType.Cnpj) ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf; 
				declaracaoServicoDest.Intermediario.IdentificacaoIntermediario.CpfCnpj.Item = declaracaoServico.Intermediario.IdentificacaoIntermediario.CpfCnpj.Item; 
				declaracaoServicoDest.Intermediario.IdentificacaoIntermediario.InscricaoMunicipal = declaracaoServico.Intermediario.IdentificacaoIntermediario.InscricaoMunicipal;
				declaracaoServicoDest.Intermediario.RazaoSocial = declaracaoServico.Intermediario.RazaoSocial;
			}
			
			// Construction data and the special regime are dropped. The Simples option and fiscal
			// incentive are copied as they are.
			declaracaoServicoDest.ConstrucaoCivil = null;
			declaracaoServicoDest.RegimeEspecialTributacaoSpecified = false;
			declaracaoServicoDest.OptanteSimplesNacional = declaracaoServico.OptanteSimplesNacional;
			declaracaoServicoDest.IncentivoFiscal = declaracaoServico.IncentivoFiscal;
		}

		/// <summary>
		/// Answer sent when polling ends in state 1 or 2. "1" gives the not-received text, and any
		/// other value gives the not-processed text. sit is echoed as Situacao.
		/// </summary>
		public static string LoteNaoProcessado(string sit)
		{
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>" + sit +"</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + (sit.Equals("1") ? "Lote não Recebido." : "Lote não Processado.") + "</Mensagem><Correcao>Consulte o lote novamente mais tarde</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
		}
		#region Cancelamento
		
		// Rotina para montar o retorno do cancelamento
		public string ConverteCancelarNfseRespostaOrig(string respPref, BeltaroCancelarNfseEnvio envio)
		{
		   // Any Numero element in the city reply marks success. The confirmation is then built by
		   // MontaRetCancelamento from the request, not from the reply. Otherwise the reply's
		   // messages are copied by position. Any exception, malformed XML included, gives the
		   // fixed E99 answer.
		   string resp = "";
		   try
		   {
				XmlDocument xmlDoc = new XmlDocument();			
				XmlNodeList numeroNota = null;

				xmlDoc.LoadXml(respPref);	
				numeroNota = xmlDoc.GetElementsByTagName("Numero", "*");

				// The success branch also sets gsNumeroNota through MontaRetCancelamento.
				if (numeroNota != null && numeroNota.Count > 0)
				{
					resp = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
							"<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
							MontaRetCancelamento(respPref, envio) +
							"</CancelarNfseResposta>";
				}
				else
				{						
					XmlNodeList lstMensagens = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
					string msgs = "";
					foreach (var objnode in lstMensagens)
					{
						XmlNode item = (XmlNode)objnode;
						string msgCodigoRetorno = item.ChildNodes.Item(0) != null ? item.ChildNodes.Item(0).InnerText : "";	
						string msgRetorno = item.ChildNodes.Item(1) != null ? item.ChildNodes.Item(1).InnerText : "";	
						string msgCorrecao = item.ChildNodes.Item(2) != null ? item.ChildNodes.Item(2).InnerText : "";
						msgs += "<MensagemRetorno><Codigo>" + msgCodigoRetorno + "</Codigo><Mensagem>" + msgRetorno + "</Mensagem><Correcao>" + msgCorrecao + "</Correcao></MensagemRetorno>";
					}
					resp = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
							"<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
							"<ListaMensagemRetorno>" + msgs + "</ListaMensagemRetorno>" +
							"</CancelarNfseResposta>";
				}
			}
			catch 
			{
				// The exception text is not returned. The answer carries only the fixed E99
				// message, and the log line holds no detail either.
				Log.WriteLine("Nota com erro 2: catch");
				resp = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"+
						"<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"+
						"<ListaMensagemRetorno>"+
						"<MensagemRetorno>"+
						"<Codigo>E99</Codigo>"+
						"<Mensagem>Erro de exceção no plugin_webiss2_sinc_rtc</Mensagem>"+
						"<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>"+
						"</MensagemRetorno>"+
						"</ListaMensagemRetorno>"+
						"</CancelarNfseResposta>";
			}
			
			return resp;
		}
		
		// Rotina para montar o retorno do cancelamento
		private string MontaRetCancelamento(string respPrefeitura, BeltaroCancelarNfseEnvio envio)
		{
			
			// Builds the confirmation entirely from the request and the local clock. The number
			// follows the leading-zero parameter, the document is written as a CNPJ, and the
			// cancellation code is always 2.
			string numeroNFSE;
			string retCanc;
			
			string nfseNumero = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
			string cnpj = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item; 
			// Uses local time with no offset, formatted as year-month-day T hour:minute:second.
			string dtHora = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
			numeroNFSE = "";

			numeroNFSE = VerificaNumeroNfseParam(cnpj, nfseNumero);
		
			// The raw requested number, not the adjusted one, is kept for a later save.
			gsNumeroNota = nfseNumero;
			
			// versao 2.01 is written here, while ConverteCancelarNfseResposta marks its
			// confirmation 2.00.
			retCanc = "<RetCancelamento><NfseCancelamento versao=\"2.01\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + numeroNFSE + "</Numero><CpfCnpj><Cnpj>" + cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal + "</InscricaoMunicipal><CodigoMunicipio>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + dtHora + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento>";
			return retCanc;

		}
		#endregion
		
		//Verifica se tem parâmetro que não deve remover os ZEROS a esquerda
		private string VerificaNumeroNfseParam(string psCnpj, string psNumeroNfse)
		{
			// A true parameter for the CNPJ keeps the number as received. Otherwise
			// FunGenericas.retornaNumeroNfse rewrites it. MontaCompNfse applies the same rule
			// inline.
			if (FunGenericas.CarregaParamNumeroNotaPrefeitura(psCnpj))
			{
				return psNumeroNfse;
			}
			else
			{			
				return FunGenericas.retornaNumeroNfse(psNumeroNfse);
			}
		}

		/// <summary>
		/// Decides whether PIS and COFINS go out in the converted RPS. tpRetPisCofins must not be
		/// null, because Equals is called on it directly.
		/// </summary>
		private static bool DeveReterPisCofins(tcInfDeclaracaoPrestacaoServico declaracaoOrig)
		{			
			/*			
			0- NÃO RETÉM
			1- RETÉM
			2- RETÉM CONFORME SUA LIBERAÇÃO
			3- RETÉM CONFORME SUA LIBERAÇÃO MEDIANTE AUTORIZAÇÃO DO SOCIO
			*/
			bool ret = false;
			// Codes "0" and "2" end here with false. For every other code, including "1", "3" or
			// an unknown value, the result is decided by the buyer alone.
			if (declaracaoOrig.Servico.tpRetPisCofins.Equals("0") || declaracaoOrig.Servico.tpRetPisCofins.Equals("2")) return false;
			
			if (declaracaoOrig.Servico.tpRetPisCofins.Equals("1") || declaracaoOrig.Servico.tpRetPisCofins.Equals("3"))
			{
				Log.WriteLine("tpRetPisCofins: " + declaracaoOrig.Servico.tpRetPisCofins);
				ret = true;
			}
			
			//Verifica Tomador: só retém de pessoa jurídica
			tcDadosTomador TomadorOrig = declaracaoOrig.Tomador;
			
			// Without a buyer, nothing is withheld.
			if (TomadorOrig == null)
			{
				Log.WriteLine("Tomador nulo ou seja não enviado");
				return false;
			}
			
			// A document longer than 11 characters counts as a legal entity and returns true. For
			// example, a 14-digit CNPJ gives true and an 11-digit CPF gives false. This overrides
			// whatever the tpRetPisCofins check set.
			if (TomadorOrig.IdentificacaoTomador != null && TomadorOrig.IdentificacaoTomador.CpfCnpj != null && TomadorOrig.IdentificacaoTomador.CpfCnpj.Item != null && TomadorOrig.IdentificacaoTomador.CpfCnpj.Item.Length > 11)
			{
				Log.WriteLine("Tomador é Pessoa Jurídica!!!");
				ret = true;
			}
			else
			{
				Log.WriteLine("Tomador é Pessoa Física!!!");
				ret = false;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Rejects the lot when the first RPS has an empty or null tpRetPisCofins. It fills
		/// resposta with the fixed error and returns false. Later RPS in the lot are not checked.
		/// </summary>
		public static bool ValidaCampotpRetPisCofins(BeltaroEnviarLoteRpsEnvio envio, ref string resposta)
		{
			EnviarLoteRpsEnvio origNFSe = envio.EnviarLoteRpsEnvio;
			
			// Only ListaRps[0] is read, so an empty list throws here.
			tcInfDeclaracaoPrestacaoServico declaracaoOrig = origNFSe.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
			
			if (string.IsNullOrEmpty(declaracaoOrig.Servico.tpRetPisCofins))
			{					
				resposta = RetornoErrotpRetPisCofins();						
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Fixed EnviarLoteRpsResposta carrying one E99 message about the missing tpRetPisCofins
		/// field.
		/// </summary>
		public static string RetornoErrotpRetPisCofins()
		{
			return   "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">\n"+
     				 "<ListaMensagemRetorno>\n"+
       				 "<MensagemRetorno>\n"+
         			 "<Codigo>E99</Codigo>\n"+
         			 "<Mensagem>O campo obrigatório [ tpRetPisCofins ] não foi informado no XML enviado pelo BeltaroDMS ou está vazio!</Mensagem>\n"+
         			 "<Correcao>Verifique os dados de envio, realize acerto ou atualização no BeltaroDMS para que seja enviado o campo obrigatório [ tpRetPisCofins ]</Correcao>\n"+
       				 "</MensagemRetorno>\n"+
     				 "</ListaMensagemRetorno>\n"+
   					 "</EnviarLoteRpsResposta>";
		}		
	
		//Finalidade: Quando precisar padronizar o numero da nota somente em cancelamento
		public static string NumeroNotaPadraoNacionalCancelamento(string psNumero)
		{			
			// The invoice's own year is the four-digit prefix kept in a 15-character number.
			// Example: "202500000000123" keeps the last 9 characters of what follows "2025" and
			// returns "2025000000123", which is 13 characters long.
			string data;
			string numeroNota = psNumero;

			// Numbers of any other length, including null or empty, are returned unchanged.
			if(!string.IsNullOrEmpty(psNumero) && psNumero.Length == 15)
			{
				data = psNumero.Substring(0, 4);
				// Only the prefix is removed, so the year may also appear among the digits.
				numeroNota = psNumero.Substring(data.Length);
				numeroNota = numeroNota.Substring(numeroNota.Length - 9);
				psNumero = data + numeroNota;
			}
			return psNumero;
		}
	}	
}
