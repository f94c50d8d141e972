// Stand-in for the city's NFS-e web service (ABRASF 2.02 SOAP, with the IBS/CBS group), which
// cannot be reached from here. It serves http://127.0.0.1:<port>/ws/nfse.asmx, reads each request
// by element names, keeps the invoices it issued in memory and computes every answer from the
// requests it received. Start: mono webiss.exe [port] (8089 by default).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace webiss
{
	public class Servidor
	{
		private const string NS = "http://www.abrasf.org.br/nfse.xsd";
		private const int TamanhoPagina = 50;
		private const string UFs = "11RO12AC13AM14RR15PA16AP17TO21MA22PI23CE24RN25PB26PE27AL28SE29BA31MG32ES33RJ35SP41PR42SC43RS50MS51MT52GO53DF";

		private class Nota
		{
			public string Cnpj, Numero, Rps;
			public XmlElement CompNfse;
			public bool Cancelada;
		}

		private readonly HttpListener listener = new HttpListener();
		private readonly XmlDocument guarda = new XmlDocument();
		private readonly List<Nota> notas = new List<Nota>();
		private int sequencia;

		public static void Main(string[] args)
		{
			int porta = args.Length > 0 ? int.Parse(args[0]) : 8089;
			new Servidor(porta).Iniciar();
			Console.WriteLine("webiss: http://127.0.0.1:" + porta + "/ws/nfse.asmx");
			Thread.Sleep(Timeout.Infinite);
		}

		public Servidor(int porta)
		{
			listener.Prefixes.Add("http://127.0.0.1:" + porta + "/ws/");
		}

		// Answers the requests one at a time on a background thread.
		public void Iniciar()
		{
			listener.Start();
			new Thread(() => { while (true) Atende(listener.GetContext()); }) { IsBackground = true }.Start();
		}

		private void Atende(HttpListenerContext contexto)
		{
			XmlDocument envelope = new XmlDocument();
			XmlElement corpo = (XmlElement)envelope.AppendChild(envelope.CreateElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/")).AppendChild(envelope.CreateElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/"));
			try
			{
				XmlDocument soap = new XmlDocument();
				soap.Load(contexto.Request.InputStream);
				XmlElement pedido = soap.GetElementsByTagName("Body", "*")[0].ChildNodes.OfType<XmlElement>().First();
				string operacao = pedido.LocalName.Replace("Request", "");
				XmlDocument dados = new XmlDocument();
				dados.LoadXml(Texto(pedido, "nfseDadosMsg"));

				XmlDocument resposta;
				if (operacao == "RecepcionarLoteRpsSincrono") resposta = RecepcionarLoteRpsSincrono(dados.DocumentElement);
				else if (operacao == "ConsultarNfsePorRps") resposta = ConsultarNfsePorRps(dados.DocumentElement);
				else if (operacao == "ConsultarNfsePorFaixa") resposta = ConsultarNfsePorFaixa(dados.DocumentElement);
				else if (operacao == "CancelarNfse") resposta = CancelarNfse(dados.DocumentElement);
				else throw new InvalidOperationException("Operação desconhecida: " + operacao);

				XmlElement retorno = (XmlElement)corpo.AppendChild(envelope.CreateElement(operacao + "Response", "http://nfse.abrasf.org.br"));
				retorno.AppendChild(envelope.CreateElement("outputXML", "http://nfse.abrasf.org.br")).InnerText = resposta.OuterXml;
			}
			catch (Exception ex)
			{
				contexto.Response.StatusCode = 500;
				XmlElement falha = (XmlElement)corpo.AppendChild(envelope.CreateElement("soap", "Fault", "http://schemas.xmlsoap.org/soap/envelope/"));
				falha.AppendChild(envelope.CreateElement("faultcode")).InnerText = "soap:Server";
				falha.AppendChild(envelope.CreateElement("faultstring")).InnerText = ex.Message;
			}
			byte[] saida = new UTF8Encoding(false).GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.OuterXml);
			contexto.Response.ContentType = "text/xml; charset=utf-8";
			contexto.Response.OutputStream.Write(saida, 0, saida.Length);
			contexto.Response.Close();
		}

		// The lot is refused whole when one RPS fails a rule; else one NFS-e is issued per RPS.
		private XmlDocument RecepcionarLoteRpsSincrono(XmlElement envio)
		{
			XmlElement lote = Filho(envio, "LoteRps");
			string cnpj = Texto(lote, "CpfCnpj");
			List<XmlElement> declaracoes = lote.GetElementsByTagName("InfDeclaracaoPrestacaoServico", "*").OfType<XmlElement>().ToList();
			List<string> chaves = new List<string>();
			XmlDocument doc = Resposta("EnviarLoteRpsSincronoResposta", out XmlElement raiz);
			List<string[]> erros = new List<string[]>();

			if (Texto(lote, "QuantidadeRps") != declaracoes.Count.ToString())
				erros.Add(new[] { "E69", "QuantidadeRps difere do número de RPS do lote", "Informe em QuantidadeRps o número de RPS enviados" });
			foreach (XmlElement declaracao in declaracoes)
			{
				XmlElement identificacao = Filho(Filho(declaracao, "Rps"), "IdentificacaoRps");
				if (identificacao == null)
				{
					erros.Add(new[] { "E11", "RPS sem IdentificacaoRps", "Informe o número, a série e o tipo do RPS" });
					continue;
				}
				string chave = ChaveRps(identificacao);
				if (notas.Any(n => n.Cnpj == cnpj && n.Rps == chave) || chaves.Contains(chave))
					erros.Add(new[] { "E10", "RPS " + chave + " já informado", "Envie um RPS ainda não convertido em NFS-e" });
				chaves.Add(chave);
				if (Valor(declaracao, "ValorServicos") <= 0)
					erros.Add(new[] { "E17", "RPS " + chave + " sem ValorServicos", "Informe um ValorServicos maior que zero" });
				if (string.IsNullOrEmpty(Texto(declaracao, "Discriminacao")))
					erros.Add(new[] { "E41", "RPS " + chave + " sem Discriminacao", "Informe a discriminação do serviço" });
			}

			El(raiz, "NumeroLote", Texto(lote, "NumeroLote"));
			El(raiz, "DataRecebimento", DateTime.Now.ToString("s"));
			if (erros.Count > 0)
			{
				Mensagens(raiz, erros.ToArray());
				return doc;
			}
			XmlElement lista = El(raiz, "ListaNfse");
			for (int i = 0; i < declaracoes.Count; i++)
			{
				Nota nota = Emite(declaracoes[i], cnpj, chaves[i]);
				lista.AppendChild(doc.ImportNode(nota.CompNfse, true));
			}
			return doc;
		}

		private Nota Emite(XmlElement declaracao, string cnpj, string chave)
		{
			Nota nota = new Nota { Cnpj = cnpj, Rps = chave, Numero = DateTime.Now.Year + (++sequencia).ToString("D9") };
			decimal servicos = Valor(declaracao, "ValorServicos");
			decimal descontos = Valor(declaracao, "DescontoIncondicionado");
			decimal baseCalculo = servicos - Valor(declaracao, "ValorDeducoes") - descontos;
			decimal aliquota = Valor(declaracao, "Aliquota");
			decimal iss = Math.Round(baseCalculo * aliquota / 100, 2);
			decimal retencoes = new[] { "ValorPis", "ValorCofins", "ValorInss", "ValorIr", "ValorCsll", "OutrasRetencoes" }.Sum(v => Valor(declaracao, v));
			if (Texto(declaracao, "IssRetido") == "1") retencoes += iss;
			string municipio = Texto(Filho(declaracao, "Servico"), "CodigoMunicipio");

			nota.CompNfse = guarda.CreateElement("CompNfse", NS);
			XmlElement nfse = El(nota.CompNfse, "Nfse");
			nfse.SetAttribute("versao", "2.02");
			XmlElement inf = El(nfse, "InfNfse");
			inf.SetAttribute("Id", "Nfse" + nota.Numero);
			El(inf, "Numero", nota.Numero);
			El(inf, "CodigoVerificacao", Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper());
			El(inf, "DataEmissao", DateTime.Now.ToString("s"));
			XmlElement valores = El(inf, "ValoresNfse");
			El(valores, "BaseCalculo", Decimal(baseCalculo));
			El(valores, "Aliquota", Decimal(aliquota));
			El(valores, "ValorIss", Decimal(iss));
			El(valores, "ValorLiquidoNfse", Decimal(servicos - retencoes - descontos - Valor(declaracao, "DescontoCondicionado")));
			XmlElement prestador = El(El(inf, "PrestadorServico"), "IdentificacaoPrestador");
			foreach (XmlNode filho in Filho(declaracao, "Prestador").ChildNodes) prestador.AppendChild(guarda.ImportNode(filho, true));
			XmlElement orgao = El(inf, "OrgaoGerador");
			El(orgao, "CodigoMunicipio", municipio);
			int uf = UFs.IndexOf(municipio.Substring(0, 2));
			El(orgao, "Uf", uf >= 0 ? UFs.Substring(uf + 2, 2) : "");
			El(inf, "DeclaracaoPrestacaoServico").AppendChild(guarda.ImportNode(declaracao, true));
			notas.Add(nota);
			return nota;
		}

		private XmlDocument ConsultarNfsePorRps(XmlElement envio)
		{
			string cnpj = Texto(Filho(envio, "Prestador"), "CpfCnpj");
			string chave = ChaveRps(Filho(envio, "IdentificacaoRps"));
			Nota nota = notas.FirstOrDefault(n => n.Cnpj == cnpj && n.Rps == chave);
			XmlDocument doc = Resposta("ConsultarNfseRpsResposta", out XmlElement raiz);
			if (nota != null) raiz.AppendChild(doc.ImportNode(nota.CompNfse, true));
			else Mensagens(raiz, new[] { "E92", "RPS " + chave + " não convertido em NFS-e", "Confira o número, a série e o tipo do RPS" });
			return doc;
		}

		private XmlDocument ConsultarNfsePorFaixa(XmlElement envio)
		{
			string cnpj = Texto(Filho(envio, "Prestador"), "CpfCnpj");
			long inicial = long.Parse(Texto(envio, "NumeroNfseInicial"));
			long final = long.Parse(Texto(envio, "NumeroNfseFinal"));
			int pagina = int.Parse(Texto(envio, "Pagina") ?? "1");
			List<Nota> faixa = notas.Where(n => n.Cnpj == cnpj && long.Parse(n.Numero) >= inicial && long.Parse(n.Numero) <= final).ToList();
			XmlDocument doc = Resposta("ConsultarNfseFaixaResposta", out XmlElement raiz);
			if (faixa.Count <= (pagina - 1) * TamanhoPagina)
			{
				Mensagens(raiz, new[] { "E90", "Nenhuma NFS-e de " + inicial + " a " + final + " na página " + pagina, "Confira a faixa e a página" });
				return doc;
			}
			XmlElement lista = El(raiz, "ListaNfse");
			foreach (Nota nota in faixa.Skip((pagina - 1) * TamanhoPagina).Take(TamanhoPagina))
				lista.AppendChild(doc.ImportNode(nota.CompNfse, true));
			if (faixa.Count > pagina * TamanhoPagina) El(lista, "ProximaPagina", (pagina + 1).ToString());
			return doc;
		}

		private XmlDocument CancelarNfse(XmlElement envio)
		{
			XmlElement pedido = Filho(envio, "Pedido");
			XmlElement identificacao = (XmlElement)pedido.GetElementsByTagName("IdentificacaoNfse", "*")[0];
			string cnpj = Texto(identificacao, "CpfCnpj");
			string numero = Texto(identificacao, "Numero");
			Nota nota = notas.FirstOrDefault(n => n.Cnpj == cnpj && n.Numero == numero);
			XmlDocument doc = Resposta("CancelarNfseResposta", out XmlElement raiz);
			if (nota == null || nota.Cancelada)
			{
				Mensagens(raiz, new[] { "E79", nota == null ? "NFS-e " + numero + " não encontrada" : "NFS-e " + numero + " já cancelada", "Confira o número da NFS-e e o prestador" });
				return doc;
			}
			nota.Cancelada = true;
			XmlElement cancelamento = guarda.CreateElement("NfseCancelamento", NS);
			cancelamento.SetAttribute("versao", "2.02");
			XmlElement confirmacao = El(cancelamento, "Confirmacao");
			confirmacao.AppendChild(guarda.ImportNode(pedido, true));
			El(confirmacao, "DataHora", DateTime.Now.ToString("s"));
			nota.CompNfse.InsertAfter(cancelamento, Filho(nota.CompNfse, "Nfse"));
			El(raiz, "RetCancelamento").AppendChild(doc.ImportNode(cancelamento, true));
			return doc;
		}

		private static XmlDocument Resposta(string nome, out XmlElement raiz)
		{
			XmlDocument doc = new XmlDocument();
			raiz = (XmlElement)doc.AppendChild(doc.CreateElement(nome, NS));
			return doc;
		}

		private static void Mensagens(XmlElement raiz, params string[][] mensagens)
		{
			XmlElement lista = El(raiz, "ListaMensagemRetorno");
			foreach (string[] mensagem in mensagens)
			{
				XmlElement item = El(lista, "MensagemRetorno");
				El(item, "Codigo", mensagem[0]);
				El(item, "Mensagem", mensagem[1]);
				El(item, "Correcao", mensagem[2]);
			}
		}

		private static XmlElement El(XmlNode pai, string nome, string texto = null)
		{
			XmlElement el = (XmlElement)pai.AppendChild(pai.OwnerDocument.CreateElement(nome, NS));
			if (texto != null) el.InnerText = texto;
			return el;
		}

		private static XmlElement Filho(XmlElement pai, string nome)
		{
			return pai == null ? null : pai.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == nome);
		}

		private static string Texto(XmlElement pai, string nome)
		{
			XmlNode no = pai == null ? null : pai.GetElementsByTagName(nome, "*")[0];
			return no == null ? null : no.InnerText.Trim();
		}

		private static decimal Valor(XmlElement pai, string nome)
		{
			return decimal.Parse(Texto(pai, nome) ?? "0", CultureInfo.InvariantCulture);
		}

		private static string Decimal(decimal valor)
		{
			return valor.ToString("0.00##", CultureInfo.InvariantCulture);
		}

		private static string ChaveRps(XmlElement identificacao)
		{
			return Texto(identificacao, "Numero") + "." + Texto(identificacao, "Serie") + "." + Texto(identificacao, "Tipo");
		}
	}
}
