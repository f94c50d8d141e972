using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using nfsetipos;
using Xunit;

public class EnvioTests
{
	[Fact]
	public void LoteDeDoisRpsViraDuasNfseEReenvioERecusado()
	{
		BeltaroEnviarLoteRpsEnvio lote = Ambiente.Lote("101", "102");
		Ambiente.Rps(lote, 1).IBSCBS = new tcInfoIBSCBS
		{
			tpOper = "1", indDest = 1, indFinal = 1, cIndOp = "030101",
			dest = new tcInfoDest { Item = "33444555000100", ItemElementName = tcTipoDocumentoIdentificacao.CNPJ, xNome = "Destinatário Ltda",
				end = new tcEnderecoDest { Item = new tcEndNac { cMun = "3550308", CEP = "01001000" }, ItemElementName = tcEndChoice.endNac, xLgr = "Rua B", nro = "20", xBairro = "Centro" } },
			valores = new tcInfoValoresIBSCBS
			{
				gReeRepRes = new tcReeRepRes { documentos = new List<tcDocumento> { new tcDocumento { Item = new tcDocOutro { nDoc = "77", xDoc = "Recibo" }, ItemElementName = tcDocumentosChoiceType.docOutro,
					dtEmiDoc = DateTime.Today, dtCompDoc = DateTime.Today, tpReeRepRes = "Item99", xTpReeRepRes = "Taxa", vlrReeRepRes = 50m } } },
				trib = new tcInfoTributosIBSCBS { gIBSCBS = new tcInfoTributosSitClas { CST = "000", cClassTrib = "000001", gTribRegular = new tcTribRegular { CSTReg = "200", cClassTribReg = "200001" } } }
			}
		};

		XElement resposta = Ambiente.Envia(lote);

		Assert.Equal("ConsultarLoteRpsResposta", resposta.Name.LocalName);
		Assert.Equal("4", Ambiente.Texto(resposta, "Situacao"));
		string[] numeros = Ambiente.Numeros(resposta);
		Assert.Equal(2, numeros.Length);
		Assert.All(numeros, n => Assert.Matches("^" + DateTime.Now.Year + "[0-9]{9}$", n));
		Assert.NotEqual(numeros[0], numeros[1]);
		Assert.Equal(new[] { "101", "102" }, Ambiente.Elementos(resposta, "IdentificacaoRps").Select(e => Ambiente.Texto(e, "Numero")));
		Assert.Equal("200001", Ambiente.Texto(resposta, "cClassTribReg"));

		resposta = Ambiente.Envia(lote);

		Assert.Equal("3", Ambiente.Texto(resposta, "Situacao"));
		Assert.Contains("RPS 101.A.1 já informado", Ambiente.Texto(resposta, "Mensagem"));
		Assert.Empty(Ambiente.Elementos(resposta, "CompNfse"));
	}
}
