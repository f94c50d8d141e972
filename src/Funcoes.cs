// Shared routines of the host's plug-ins: settings from configurador.xml, invoice numbers and the log.
using System;
using System.IO;
using System.Xml;

namespace Funcoes
{
	public static class FunGenericas
	{
		/// <summary>
		/// The value of the complement "chave" of the provider "cnpj" in configurador.xml beside
		/// the running program; "" when the file, the provider or the key is absent.
		/// </summary>
		public static string BuscaComplementosConfigurador(string cnpj, string chave)
		{
			string arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configurador.xml");
			if (!File.Exists(arquivo)) return "";

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(arquivo);
			foreach (XmlElement prestador in xmlDoc.GetElementsByTagName("prestador"))
			{
				if (prestador.GetAttribute("cnpj") != cnpj) continue;
				foreach (XmlElement complemento in prestador.GetElementsByTagName("complemento"))
				{
					if (complemento.GetAttribute("nome") == chave) return complemento.GetAttribute("valor");
				}
			}
			return "";
		}

		// True when the provider keeps the city's invoice number as it is ("numeroNotaPrefeitura" = "sim").
		public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
		{
			return BuscaComplementosConfigurador(cnpj, "numeroNotaPrefeitura").Trim().ToLower().Equals("sim");
		}

		// Drops the leading zeros of an invoice number.
		public static string retornaNumeroNfse(string numero)
		{
			string semZeros = numero.TrimStart('0');
			return semZeros.Length > 0 ? semZeros : "0";
		}

		public static string MontaCompNfse(string xml, string cnpj)
		{
			string numero = "";
			return MontaCompNfse(xml, cnpj, ref numero);
		}

		/// <summary>
		/// The CompNfse elements of a city reply, each invoice number passed through
		/// retornaNumeroNfse unless the provider keeps the city's number. "numero" gets the
		/// city's own number of the first invoice.
		/// </summary>
		public static string MontaCompNfse(string xml, string cnpj, ref string numero)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(xml);
			bool manterNumero = CarregaParamNumeroNotaPrefeitura(cnpj);
			string nfse = "";
			foreach (XmlElement compNfse in xmlDoc.GetElementsByTagName("CompNfse", "*"))
			{
				XmlElement infNfse = (XmlElement)compNfse.GetElementsByTagName("InfNfse", "*")[0];
				foreach (XmlNode filho in infNfse.ChildNodes)
				{
					if (filho.LocalName != "Numero") continue;
					if (nfse == "") numero = filho.InnerText;
					if (!manterNumero) filho.InnerText = retornaNumeroNfse(filho.InnerText);
				}
				nfse += compNfse.OuterXml;
			}
			return nfse;
		}
	}

	public static class Log
	{
		// Appends the line, with date and time, to the log file in the current folder.
		public static void WriteLine(string linha)
		{
			File.AppendAllText("plugin_nfse.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + linha + Environment.NewLine);
		}
	}
}
