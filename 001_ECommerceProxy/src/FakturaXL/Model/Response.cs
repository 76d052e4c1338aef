/*
 * Base for parsed service replies: the numeric kod element is read into Kod, and SprawdzKod turns
 * that code into an outcome. Only codes 5 and 32 let SprawdzKod return; every other listed code
 * raises ECommerceException with its Polish message, including codes whose text reads as a
 * success. Codes missing from the switch, such as 0 when the kod element is absent and the
 * property keeps its default, also return without an exception. SprawdzKod reads nothing but Kod,
 * so its answer only means something after the reply has been deserialized into a concrete
 * subclass such as ListaDokumentowResponse.
 */
using WeldeRia.MK.ECommerce.FakturaXL.Generic;
using System;
using System.Xml.Serialization;
using WeldeRia.MK.ECommerce.Generic;

namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
    /// <summary>
    /// Being abstract, it is never deserialized directly; each concrete reply inherits the kod
    /// element and the check below, next to its own elements.
    /// </summary>
    public abstract class Response : IResponse
    {
        /// <summary>
        /// Parsed as Int32, so a kod value that is not an integer makes XmlSerializer fail during
        /// deserialization, before SprawdzKod can run.
        /// </summary>
        [XmlElement(ElementName = "kod", Namespace = "")]
        public Int32 Kod { get; set; }
        /// <summary>
        /// Returns normally or throws; the message is never returned as a value. Example: Kod = 5
        /// hits the break and returns, Kod = 6 throws with the wrong-document-type message, and Kod
        /// = 999 matches no case and returns.
        /// </summary>
        public void SprawdzKod()
        {
            // Case order carries no meaning: 210 and 211 sit between 24 and 25, and since every
            // label is a distinct constant, the outcome depends only on the value.
            switch (Kod)
            {
                // Throws even though the message reports a document as added; codes 20, 23, 33,
                // 49, 53, 61 and 62, whose messages report deletion, sending, saving, KSeF
                // submission, KSeF numbering or tag changes, throw in the same way.
                case 1: throw new ECommerceException("Dokument został poprawnie dodany");
                // The rate-limit reply also ends in an exception; nothing in this method waits or
                // retries, so any pause before resending is left to the caller.
                case 2: throw new ECommerceException("Przekroczono ilość zapytań na sekundę, prosimy spróbować za 5 sekund");
                case 3: throw new ECommerceException("Nie istnieje taki api_token");
                case 4: throw new ECommerceException("Nie istnieje dokument o takim ID");
                // One of only two success codes; break leaves the switch and the method returns
                // without raising anything.
                case 5: /* OK */ break;
                case 6: throw new ECommerceException("Błędny typ dokumentu");
                case 7: throw new ECommerceException("Dokument o takim numerze już istnieje");
                case 8: throw new ECommerceException("Nie istnieje taki id_dzialy_firmy");
                case 9: throw new ECommerceException("Nazwa Nabywcy nie może być pusta");
                case 10: throw new ECommerceException("Nieprawidłowy NIP");
                case 11: throw new ECommerceException("Błędny kraj");
                case 12: throw new ECommerceException("Nazwa produktu nie może być pusta");
                case 13: throw new ECommerceException("Data musi mieć postać yyyy-mm-dd");
                case 14: throw new ECommerceException("Błędny status");
                case 15: throw new ECommerceException("Błędna waluta");
                case 16: throw new ECommerceException("Brak kursu dla tej daty, nie mozna wystawić faktury");
                case 17: throw new ECommerceException("Błędny język");
                case 18: throw new ECommerceException("Błędny rodzaj_platnosci");
                case 19: throw new ECommerceException("Limit bezpłatnych faktur w darmowym pakiecie został osiągnięty-prosimy o zakup Pakietu Pełnego");
                case 20: throw new ECommerceException("Dokument został poprawnie skasowany");
                case 21: throw new ECommerceException("Miesiąc został zamknięty nie można w nim dodawać ani wprowadzać nowych faktur");
                case 22: throw new ECommerceException("Wysłanie faktury na email nie powiodło się z powodu braku adresu email nabywcy na fakturze");
                case 23: throw new ECommerceException("Poprawne wysłanie dokumentu emailem");
                case 24: throw new ECommerceException("Nieprawidłowe pole magazyn_id");
                // 210 and 211 concern warehouse documents and stand outside the 1 to 67 run;
                // placement in the switch does not affect which of them matches.
                case 210: throw new ECommerceException("Dokument magazynowy nie został automatycznie zaktualizowany ponieważ ilość nie może być mniejsza od 0");
                case 211: throw new ECommerceException("Dokument magazynowy nie został automatycznie dodany ponieważ ilość nie może być mniejsza od 0");
                case 25: throw new ECommerceException("Przekroczono maksymalny rozmiar przesyłanego pliku");
                case 26: throw new ECommerceException("Nie istnieje produkt o takiej nazwie");
                case 27: throw new ECommerceException("Dział o takim ID nie istnieje");
                case 28: throw new ECommerceException("Maksymalny zakres dat do 31 dni");
                case 29: throw new ECommerceException("Brak numeru dokumentu");
                case 30: throw new ECommerceException("Dokument główny posiada już relację z innym dokumentem");
                case 31: throw new ECommerceException("Dokument podłączany posiada już relację z innym dokumentem");
                // Second success code; like 5, it returns without throwing, while the neighbouring
                // 31 and 33 both throw.
                case 32: /* OK */ break;
                case 33: throw new ECommerceException("Dokument został poprawnie zapisany");
                case 34: throw new ECommerceException("Nie została wprowadzona żadna zmiana w dokumencie");
                case 35: throw new ECommerceException("Kwota wpłaty musi być większa od 0");
                case 36: throw new ECommerceException("Za duża ilość wpłat");
                case 37: throw new ECommerceException("Dokument został już wcześniej opłacony");
                case 38: throw new ECommerceException("Imię nie może być puste");
                case 39: throw new ECommerceException("Nazwisko nie może być puste");
                case 40: throw new ECommerceException("Nie istnieje dokument korygowany o tym ID");
                case 41: throw new ECommerceException("Waluta w dokumencie korygującym musi być taka sama jak w dokumencie korygowanym");
                case 42: throw new ECommerceException("Nieprawidłowe wykorzystanie API prosimy o kontakt z bok @fakturaxl.pl");
                case 43: throw new ECommerceException("Nie można korygować tego typu dokumentu");
                case 44: throw new ECommerceException("Brak wystarczającej ilości produktów w magazynie");
                case 45: throw new ECommerceException("Nie można skasować dokumentu ponieważ został już przesłany do KSeF");
                case 46: throw new ECommerceException("Dokument nie został skasowany");
                case 47: throw new ECommerceException("Maksymalna ilość pozycji na dokumencie to 700");
                case 48: throw new ECommerceException("Nie można wysłać dokumentu ponieważ nie został jeszcze nadany numer KSeF.");
                case 49: throw new ECommerceException("Dokument został prawidłowo przesłany do KSeF");
                case 50: throw new ECommerceException("Błąd podczas wysyłania dokumentu do KSeF");
                case 51: throw new ECommerceException("Dokument został już wcześniej wysłany do KSeF");
                case 52: throw new ECommerceException("W celu wysyłania i pobierania faktur z Krajowego Systemu e-Faktur należy w ustawieniach dodać połączenie do KSeF.");
                case 53: throw new ECommerceException("Numer KSeF został poprawnie nadany");
                case 54: throw new ECommerceException("Numer KSeF nie został poprawnie nadany");
                case 55: throw new ECommerceException("Dokument o tym ID nie został wcześniej wysłany do KSeF");
                case 56: throw new ECommerceException("OSS - NIP nabywcy musi być pusty");
                case 57: throw new ECommerceException("OSS - kraj nabywcy musi należeć do jednego z krajów UE z wyłączeniem Polski");
                case 58: throw new ECommerceException("OSS - nieprawidłowa wybrana stawka VAT dla wybranego kraju");
                case 59: throw new ECommerceException("OSS - prosimy o podanie parametru oss_kraj_wysylki_id");
                case 60: throw new ECommerceException("Brak podanego produkt_id");
                case 61: throw new ECommerceException("Tagi zostały poprawnie dodane");
                case 62: throw new ECommerceException("Tagi zostały skasowane");
                case 63: throw new ECommerceException("Wysyłanie emaili prze API dostępne jest tylko dla kont z pakietem pełnym");
                case 64: throw new ECommerceException("Nie istnieje taki dokument_rel_id");
                case 65: throw new ECommerceException("Dokument dokument_rel_id musi mieć taką samą walutę jak wystawiany dokument");
                case 66: throw new ECommerceException("Dokument dokument_rel_id ma już relacje z innym dokumentem");
                case 67: throw new ECommerceException("Nieprawidłowy typ dokumentu dokument_rel_id");
                // Last case; values not listed, such as 0, 68 or negative numbers, match nothing,
                // so the method returns exactly as it does for 5 or 32.
                case 900: throw new ECommerceException("Trwają prace konserwacyjne, zapraszamy za kilka minut.");
            }
        }
    }
}
